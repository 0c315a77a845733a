using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using AppKit;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace MsgViewer.Tests
{
	/// <summary>
	/// Runs the program's own start (Main) on the stand-in host with a script of console commands,
	/// in a fresh home folder (Desktop, temp folder, config folder), and keeps what it printed.
	/// </summary>
	public class AppRun
	{
		public string Home;
		public string Output;

		public AppRun ()
		{
			Home = Path.Combine (Path.GetTempPath (), "olmtest-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (Path.Combine (Home, "Desktop"));
			Directory.CreateDirectory (Path.Combine (Home, "tmp"));
		}

		public string Run (params string[] lines)
		{
			return Run (new StringReader (string.Join ("\n", lines) + "\n"));
		}

		/// <summary>
		/// The same with the script read from the given reader, which may hold a line back until
		/// the program has reached some point.
		/// </summary>
		public string Run (TextReader input)
		{
			string oldHome = Environment.GetEnvironmentVariable ("HOME");
			string oldTmp = Environment.GetEnvironmentVariable ("TMPDIR");
			TextReader oldIn = Console.In;
			TextWriter oldOut = Console.Out;
			StringWriter output = new StringWriter ();
			try {
				Environment.SetEnvironmentVariable ("HOME", Home);
				Environment.SetEnvironmentVariable ("TMPDIR", Path.Combine (Home, "tmp") + "/");
				Console.SetIn (input);
				Console.SetOut (output);
				MethodInfo main = typeof (ViewController).Assembly.EntryPoint;
				main.Invoke (null, new object[] { new string[0] });
			}
			finally {
				Console.SetIn (oldIn);
				Console.SetOut (oldOut);
				Environment.SetEnvironmentVariable ("HOME", oldHome);
				Environment.SetEnvironmentVariable ("TMPDIR", oldTmp);
			}
			Output = output.ToString ();
			return Output;
		}

		public NSWindow MainWindow {
			get { return NSApplication.SharedApplication.MainWindow; }
		}

		public ViewController View {
			get { return (ViewController)MainWindow.ContentViewController; }
		}

		/// <summary>
		/// The value of a private outlet or field of an object made by the program.
		/// </summary>
		public static T Get<T> (object owner, string name)
		{
			Type type = owner.GetType ();
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
			PropertyInfo property = type.GetProperty (name, flags);
			if (property != null)
				return (T)property.GetValue (owner);
			return (T)type.GetField (name, flags).GetValue (owner);
		}

		public string Path2 (params string[] parts)
		{
			return Path.Combine (Home, Path.Combine (parts));
		}

		/// <summary>
		/// Writes an .olm archive (a ZIP with directory entries) holding the given files, each
		/// given as "folder/name.xml" and its text.
		/// </summary>
		public string MakeOlm (string relativePath, params string[] entries)
		{
			string path = Path2 (relativePath);
			Directory.CreateDirectory (Path.GetDirectoryName (path));
			using (ZipArchive zip = ZipFile.Open (path, ZipArchiveMode.Create)) {
				var folders = new System.Collections.Generic.HashSet<string> ();
				for (int i = 0; i < entries.Length; i += 2) {
					string name = entries [i];
					for (int cut = name.IndexOf ('/'); cut != -1; cut = name.IndexOf ('/', cut + 1)) {
						if (folders.Add (name.Substring (0, cut + 1)))
							zip.CreateEntry (name.Substring (0, cut + 1));
					}
					if (name.EndsWith ("/"))
						continue;
					using (StreamWriter writer = new StreamWriter (zip.CreateEntry (name).Open (), new UTF8Encoding (false)))
						writer.Write (entries [i + 1]);
				}
			}
			return path;
		}
	}
}
