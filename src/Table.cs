using System;
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Calendar;

namespace MsgViewer
{
	/// <summary>
	/// One row of the right-pane table. The first six columns are the shown values; SeventhColumn
	/// is the row's kind (1 mail, 2 contact, 3 appointment) and the last three hold the item
	/// itself, null where the kind does not use them.
	/// </summary>
	public class Table
	{
		public string FirstColumn { get; set; }
		public string SecondColumn { get; set; }
		public string ThirdColumn { get; set; }
		public string FourthColumn { get; set; }
		public string FifthColumn { get; set; }
		public string SixthColumn { get; set; }
		public int SeventhColumn { get; set; }
		public MailMessage EighthColumn { get; set; }
		public MapiContact NinthColumn { get; set; }
		public Appointment TenthColumn { get; set; }

		public Table (string c1, string c2, string c3, string c4, string c5, string c6, int c7, MailMessage c8, MapiContact c9, Appointment c10)
		{
			FirstColumn = c1;
			SecondColumn = c2;
			ThirdColumn = c3;
			FourthColumn = c4;
			FifthColumn = c5;
			SixthColumn = c6;
			SeventhColumn = c7;
			EighthColumn = c8;
			NinthColumn = c9;
			TenthColumn = c10;
		}
	}
}
