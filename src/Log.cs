/*
 * Appends one line per call to a text file in a desktop folder named after PRODUCTNAMEDIR. Each
 * method returns true on success and false on any exception rather than throwing.
 */
using System;
using System.Linq;
using System.IO;

namespace MsgViewer
{
	public class Log
	{
		public Log ()
		{
		}
		public static Boolean WriteLog(string strMessage)
		{
			try
			{
					// FileMode.Append creates the file but not its folder. If
					// Desktop/TalsaTix/<PRODUCTNAMEDIR> is absent, this throws and false is
					// returned.
					FileStream fs = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/TalsaTix/" + Constants.PRODUCTNAMEDIR + "/SavingLog.txt", FileMode.Append, FileAccess.Write);
					StreamWriter sw = new StreamWriter(fs);
					sw.WriteLine(strMessage);
					sw.Close();
					fs.Close();
					return true;
			}
			catch (Exception)
			{
				return false;
			}

		}
		/// <summary>
		/// Uses the same folder as WriteLog but a separate file, and prefixes each line with the
		/// current local time.
		/// </summary>
		public static Boolean WriteErrorLog(string strMessage)
		{
			try
			{
				string strLogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);      
				strLogFilePath = strLogFilePath + "/TalsaTix/" + Constants.PRODUCTNAMEDIR + "/" + Constants.PRODUCTNAMEDIR +"ErrorLog.txt" ;

				// DateTime.Now.ToString() uses the current culture's format, so the timestamp
				// layout depends on the user's locale settings.
				string logLine = DateTime.Now.ToString() + " " + strMessage;


				FileStream fs = new FileStream(strLogFilePath, FileMode.Append, FileAccess.Write);
				StreamWriter sw = new StreamWriter(fs);
				sw.WriteLine(logLine);
				sw.Close();
				fs.Close();

				return true;
			}
			catch (Exception)
			{
				return false;
			}

		}
	}
}
