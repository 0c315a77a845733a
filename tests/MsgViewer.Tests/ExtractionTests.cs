/*
 * Drives the program through AppRun with scripts of console commands and checks what the address
 * extraction writes. Script wraps one or more Extract blocks in a fixed opening (add the archive,
 * wait, check tree row 1) and a closing quit. Run first puts a recording xdg-open on PATH, so
 * Opened can later list the paths the program handed to it. The assertions read the CSV files
 * found through ArchiveFolder and Addresses, the printed status rows, and SavingLog.txt under the
 * test home's Desktop. HeldInput holds one command back until the program reaches the state a test
 * needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AppKit;
using Xunit;

namespace MsgViewer.Tests
{
	/// <summary>
	/// The extraction job as a user runs it: check folders in the tree, press Extract, fill the
	/// dialog, press its Extract, answer the completion alerts, read the status tab and the CSV
	/// files under destination/date/archive/folder.
	/// </summary>
	public class ExtractionTests
	{
		/// <summary>
		/// Addresses asserts this first line before returning any rows, so every CSV checked here
		/// must start with it.
		/// </summary>
		const string Header = "Email Address, Display Name, Email String";

		[Fact]
		public void ExtractsEachAddressOnceAFolderIntoFiveCsvFiles ()
		{
			AppRun app = new AppRun ();
			// Inbox names alice in both mails, bob in both To lists, and dan and eve in both Cc
			// and Bcc lists, yet each is written once; its count is 7 (alice, bob, carol, dan,
			// eve, zed, yan), Sent's is 2, and the total is 9.
			string olm = app.MakeOlm ("a.olm",
				"Inbox/m1.xml", Samples.Mail ("One", "Alice <alice@a.com>", new[] { "bob@b.com", "carol@c.com" }, new[] { "Dan <dan@d.com>" }, new[] { "eve@e.com" }, "write to zed@z.com please"),
				"Inbox/m2.xml", Samples.Mail ("Two", "alice@a.com", new[] { "bob@b.com" }, new[] { "dan@d.com" }, new[] { "eve@e.com" }, "<p>Ask <b>zed@z.com</b> or</p><p>yan@y.com</p>", html: true),
				"Sent/m3.xml", Samples.Mail ("Three", "alice@a.com", new[] { "bob@b.com" }));
			string dest = app.Path2 ("out");

			string output = Run (app, Script (olm, Extract (dest)));

			Assert.Contains ("ALERT Conversion Complete", output);
			string archive = ArchiveFolder (dest);
			// Only one row for alice, the one carrying the display name Alice and the full string
			// as written in the header.
			Assert.Equal (new[] { Header, "alice@a.com,Alice,Alice <alice@a.com>" }, File.ReadAllLines (Path.Combine (archive, "Inbox", "From.csv")));
			Assert.Equal (new[] { "bob@b.com", "carol@c.com" }, Addresses (archive, "Inbox", "To.csv"));
			Assert.Equal (new[] { "dan@d.com" }, Addresses (archive, "Inbox", "Cc.csv"));
			Assert.Equal (new[] { "eve@e.com" }, Addresses (archive, "Inbox", "Bcc.csv"));
			// zed is in both bodies but listed once, and yan is taken from the text of the second
			// mail's HTML body.
			Assert.Equal (new[] { "zed@z.com", "yan@y.com" }, Addresses (archive, "Inbox", "Body.csv"));
			Assert.Equal (new[] { "alice@a.com" }, Addresses (archive, "Sent", "From.csv"));
			Assert.Equal (new[] { "bob@b.com" }, Addresses (archive, "Sent", "To.csv"));
			// The status row reads folder | processed / total | addresses saved | status, and here
			// body addresses count with header ones: 5 + 2 = 7.
			Assert.Contains ("/a.olm/Inbox | 2 / 2 | 7 | Complete", output);
			Assert.Contains ("/a.olm/Sent | 1 / 1 | 2 | Complete", output);
			string log = SavingLog (app);
			Assert.Contains ("Total Emails Processed : 2/2\nEmail Addresses Saved : 7", log);
			// The log's overall total adds the folders: 7 + 2 = 9.
			Assert.Contains ("Total Email Addresses Saved : 9", log);
		}

		/// <summary>
		/// A field's filter limits that field only; subject, size, date and attachments drop the
		/// whole mail; with Filters off nothing is filtered.
		/// </summary>
		[Fact]
		public void EachFilterOfTheDialogKeepsAndDropsTheRightAddresses ()
		{
			AppRun app = new AppRun ();
			string olm = app.MakeOlm ("a.olm",
				"Inbox/m1.xml", Samples.Mail ("Invoice 7", "Alice <alice@a.com>", new[] { "bob@b.com", "carol@c.com" }, new[] { "dan@d.com", "dave@x.com" }, new[] { "eve@e.com", "ed@x.com" }, "zed@z.com yan@x.com", sent: "2024-03-04T12:00:00", attachments: new[] { "report.txt=att1" }),
				"Inbox/m2.xml", Samples.Mail ("Hello", "gina@g.com", new[] { "hal@h.com" }, new[] { "ivy@i.com" }, new[] { "jo@j.com" }, "kim@k.com " + new string ('x', 5000), sent: "2024-06-01T12:00:00"),
				"Inbox/com.microsoft.__Attachments/att1", "report");
			// Each key names both the run's destination folder under the test home and the dialog
			// commands for that run; only "off" leaves FilterCheck untouched, so its attachment
			// box is set while filtering stays off.
			var runs = new Dictionary<string, string[]> {
				{ "from", new[] { "toggle FilterCheck", "toggle FromCheck", "toggle FromContainsCheck", "type FromText ALICE" } },
				{ "to", new[] { "toggle FilterCheck", "toggle ToCheck", "toggle ToContainsCheck", "type ToText carol, hal@h" } },
				{ "cc", new[] { "toggle FilterCheck", "toggle CcCheck", "toggle CcContainsCheck", "type CcText x.com" } },
				{ "bcc", new[] { "toggle FilterCheck", "toggle BccCheck", "toggle BccContainsCheck", "type BccText jo@,eve" } },
				{ "body", new[] { "toggle FilterCheck", "toggle BodyCheck", "toggle BodyContainsCheck", "type BodyText x.com" } },
				{ "subject", new[] { "toggle FilterCheck", "toggle SubjectCheck", "toggle SubjectContainsCheck", "type SubjectText invoice" } },
				{ "size", new[] { "toggle FilterCheck", "toggle SizeCheck", "type SizeText 3", "select SizeUnitPopup 1" } },
				{ "date", new[] { "toggle FilterCheck", "toggle DateCheck", "type StartDateText 2024-05-01", "type EndDateText 2024-07-01" } },
				{ "attachment", new[] { "toggle FilterCheck", "toggle AttachmentCheck" } },
				{ "off", new[] { "toggle AttachmentCheck" } },
			};

			// All ten extractions run one after another in a single program session, each writing
			// under its own destination.
			Run (app, Script (olm, runs.SelectMany (run => Extract (app.Path2 (run.Key), run.Value)).ToArray ()));

			Func<string, string, string[]> found = (run, file) => Addresses (ArchiveFolder (app.Path2 (run)), "Inbox", file);
			Assert.Equal (new[] { "alice@a.com" }, found ("from", "From.csv"));
			// The From filter limits From only: To still gets bob, carol and hal from both mails.
			Assert.Equal (3, found ("from", "To.csv").Length);
			// The text is split at commas, so "carol" and "hal@h" each match by containing, while
			// bob is left out.
			Assert.Equal (new[] { "carol@c.com", "hal@h.com" }, found ("to", "To.csv"));
			Assert.Equal (new[] { "dave@x.com" }, found ("cc", "Cc.csv"));
			// Both mails give one match each, eve from the first and jo from the second.
			Assert.Equal (new[] { "eve@e.com", "jo@j.com" }, found ("bcc", "Bcc.csv"));
			Assert.Equal (new[] { "yan@x.com" }, found ("body", "Body.csv"));
			// "invoice" matches "Invoice 7" regardless of case, so only the first mail is kept,
			// and its body addresses too.
			Assert.Equal (new[] { "alice@a.com" }, found ("subject", "From.csv"));
			Assert.Equal (new[] { "zed@z.com", "yan@x.com" }, found ("subject", "Body.csv"));
			// The second mail, carrying 5000 characters of padding in its body, is dropped; the
			// first is kept.
			Assert.Equal (new[] { "alice@a.com" }, found ("size", "From.csv"));
			// The range from May 1 to July 1 keeps the mail sent on June 1 and drops the one sent
			// on March 4.
			Assert.Equal (new[] { "gina@g.com" }, found ("date", "From.csv"));
			Assert.Equal (new[] { "alice@a.com" }, found ("attachment", "From.csv"));
			// With filtering off, both mails are read although the attachment box is set.
			Assert.Equal (new[] { "alice@a.com", "gina@g.com" }, found ("off", "From.csv"));
		}

		[Fact]
		public void TheTrialStopsAtTwentyFiveAddressesAndSaysSoAfterTheCompletionAlert ()
		{
			AppRun app = new AppRun ();
			var entries = new List<string> ();
			for (int m = 0; m < 3; m++) {
				entries.Add ("Inbox/m" + m + ".xml");
				entries.Add (Samples.Mail ("S" + m, "s" + m + "@s.com", Enumerable.Range (0, 9).Select (k => "r" + m + k + "@r.com").ToArray ()));
			}
			string olm = app.MakeOlm ("a.olm", entries.ToArray ());
			string dest = app.Path2 ("out");

			string output = Run (app, Script (olm, Extract (dest)));

			int complete = output.IndexOf ("ALERT Conversion Complete");
			// The trial alert must come after the completion alert, not in its place.
			Assert.True (complete >= 0 && output.IndexOf ("ALERT Trial version") > complete, output);
			string inbox = Path.Combine (ArchiveFolder (dest), "Inbox");
			Assert.Equal (25, Addresses (inbox, "From.csv").Length + Addresses (inbox, "To.csv").Length);
			// The folder still counts all 3 mails as processed and reads Complete, though only 25
			// addresses were saved.
			Assert.Contains ("/a.olm/Inbox | 3 / 3 | 25 | Complete", output);
			Assert.Contains ("Total Email Addresses Saved : 25", SavingLog (app));
		}

		/// <summary>
		/// A contact gives the addresses of its notes, with or without the sender filter; a draft
		/// without times keeps its attachment for the attachment filter; an appointment is written
		/// as iCalendar text (read back from the scratch file) with its quoted time zone, escaped
		/// text, location, plain description and monthly rule with its end.
		/// </summary>
		[Fact]
		public void ContactsDraftsAndAppointmentsAreReadWhole ()
		{
			AppRun app = new AppRun ();
			string olm = app.MakeOlm ("a.olm",
				"Address Book/Contacts.xml", Samples.Contacts (new[] { "FirstName=Ann", "NotesPlain=Ask zed@z.com please" }),
				"Drafts/d.xml", Samples.Mail ("Draft", "dee@d.com", new[] { "bob@b.com" }, sent: "", attachments: new[] { "report.txt=att1" }),
				"Drafts/com.microsoft.__Attachments/att1", "report",
				"Calendar/Calendar.xml", Samples.Calendar (new[] { "Summary=Plan; review, go", "StartTime=2024-03-04T09:30:00", "EndTime=2024-03-04T10:30:00",
					"StartTimeZone=(UTC+05:30) Chennai", "Location=Room 4, east wing", "DescriptionPlain=Line one\nline two",
					"OPFRecurrencePatternType=OPFRecurrencePatternAbsoluteMonthly", "OPFRecurrenceGetPatternEndDate=2024-12-04T00:00:00" }));

			// Three runs: no filter, a sender filter that no sender matches, and the attachment
			// filter.
			Run (app, Script (olm, Extract (app.Path2 ("plain")).Concat (Extract (app.Path2 ("from"), "toggle FilterCheck", "toggle FromCheck", "toggle FromContainsCheck", "type FromText nobody"))
				.Concat (Extract (app.Path2 ("attachment"), "toggle FilterCheck", "toggle AttachmentCheck")).ToArray ()));

			Assert.Equal (new[] { "zed@z.com" }, Addresses (ArchiveFolder (app.Path2 ("plain")), "Address Book", "Body.csv"));
			// The contact's notes still give zed under a sender filter that matches nobody.
			Assert.Equal (new[] { "zed@z.com" }, Addresses (ArchiveFolder (app.Path2 ("from")), "Address Book", "Body.csv"));
			Assert.Equal (new[] { "dee@d.com" }, Addresses (ArchiveFolder (app.Path2 ("attachment")), "Drafts", "From.csv"));
			// The iCalendar text is read back from the scratch file under the tmp folder that
			// AppRun sets as TMPDIR.
			string ics = File.ReadAllText (app.Path2 ("tmp", "TalsaTix", "OLMViewer", "tempCalendarVcf.ics"));
			// The times keep their clock values under the quoted TZID; ';' and ',' are escaped
			// with a backslash and the newline is written as \n.
			Assert.Contains ("\nBEGIN:VEVENT\nDTSTART;TZID=\"(UTC+05:30) Chennai\":20240304T093000\nDTEND;TZID=\"(UTC+05:30) Chennai\":20240304T103000\n"
				+ "SUMMARY;CHARSET=UTF-8:Plan\\; review\\, go\nDESCRIPTION;CHARSET=UTF-8:Line one\\nline two\nLOCATION;CHARSET=UTF-8:Room 4\\, east wing\n", ics);
			Assert.Contains ("\nRRULE:FREQ=MONTHLY;UNTIL=20241204T000000\n", ics);
		}

		[Fact]
		public void NothingCheckedOrNoDestinationStartsNothing ()
		{
			AppRun app = new AppRun ();
			string olm = app.MakeOlm ("a.olm", "Inbox/m1.xml", Samples.Mail ("One", "alice@a.com", new[] { "bob@b.com" }));
			string dest = app.Path2 ("out");

			// The first dialog is opened with no folder checked, and the second with row 1 checked
			// but without a destination typed in it; each alert is answered with an empty line and
			// each dialog is cancelled.
			string output = Run (app, "click Add File", olm, "", "wait",
				"click Extract", "type DestPathText " + dest, "click Extract", "", "click Cancel",
				"check 1", "click Extract", "click Extract", "", "click Cancel", "wait", "rows Tab22Table", "quit");

			Assert.Contains ("ALERT Details Missing", output);
			Assert.Contains ("ALERT Destination Missing", output);
			Assert.DoesNotContain ("ALERT Conversion", output);
			// The status table prints only its title row, so no folder entered it.
			Assert.EndsWith ("Folder | Processed / Total | Addresses Saved | Status\n", output);
			Assert.False (Directory.Exists (dest));
			// Nothing was written: no destination folder and no saving log.
			Assert.False (File.Exists (app.Path2 ("Desktop", "TalsaTix", "OLMAddExtractor", "SavingLog.txt")));
		}

		/// <summary>
		/// Abort is pressed once the first addresses are written; the run ends after the file in
		/// hand. Show Reports then hands SavingLog.txt to the desktop's opener.
		/// </summary>
		[Fact]
		public void AbortStopsTheRunAndShowReportsOpensTheLog ()
		{
			AppRun app = new AppRun ();
			// Enough identical mails to keep the run going until the held Abort is sent.
			const int total = 5000;
			var entries = new List<string> ();
			string mail = Samples.Mail ("Same", "alice@a.com", new[] { "bob@b.com" });
			for (int m = 0; m < total; m++) {
				entries.Add ("Big/m" + m + ".xml");
				entries.Add (mail);
			}
			string olm = app.MakeOlm ("a.olm", entries.ToArray ());
			string dest = app.Path2 ("out");
			// "click Abort" is held back by HeldInput; the lines that follow it answer the alerts
			// that the abort brings up.
			string[] script = Script (olm, "click Extract", "type DestPathText " + dest, "click Extract",
				"click Abort", "1", "wait", "2", "", "rows Tab22Table", "click Show Reports", "quit");
			// Abort is released once any From.csv exists under the destination, that is, once the
			// first addresses are written.
			Func<bool> writing = () => Directory.Exists (dest) && Directory.EnumerateFiles (dest, "From.csv", SearchOption.AllDirectories).Any ();

			string output = Run (app, new HeldInput (script, "click Abort", writing));

			Assert.Contains ("ALERT Abort", output);
			Assert.Contains ("ALERT Conversion Aborted", output);
			// The status row shows 1 of 5000 processed with bob and alice saved, and the status
			// Aborted.
			Assert.Contains ("/a.olm/Big | 1 / " + total + " | 2 | Aborted", output);
			// The private progress field is read by reflection; its text is "read / total", and
			// the read count must stay below 5000.
			string[] read = AppRun.Get<NSTextField> (app.View, "ProgressStatusText").StringValue.Split (" / ");
			Assert.True (int.Parse (read [0]) < total, "read " + read [0]);
			Assert.Contains ("Processing was aborted.", SavingLog (app));
			string log = app.Path2 ("Desktop", "TalsaTix", "OLMAddExtractor", "SavingLog.txt");
			// The log path may reach the opener only later, so opened.txt is polled for up to ten
			// seconds.
			Assert.True (SpinWait.SpinUntil (() => Opened (app).Contains (log), 10000), string.Join ("\n", Opened (app)));
		}

		static string[] Script (string olm, params string[] then)
		{
			// Row 1 of the tree is the archive row, so checking it selects the archive's folders
			// for extraction.
			return new[] { "click Add File", olm, "", "wait", "check 1" }.Concat (then).Concat (new[] { "quit" }).ToArray ();
		}

		/// <summary>
		/// One extraction through the dialog; both alerts that follow take their first button,
		/// then the status rows are printed.
		/// </summary>
		static string[] Extract (string dest, params string[] dialog)
		{
			// The dialog's own commands come before the destination is typed, and the status rows
			// are printed only after both alerts are answered.
			return new[] { "click Extract" }.Concat (dialog).Concat (new[] { "type DestPathText " + dest, "click Extract", "wait", "", "", "rows Tab22Table" }).ToArray ();
		}

		static string Run (AppRun app, params string[] lines)
		{
			// The trailing newline ends the last command as a full line.
			return Run (app, new StringReader (string.Join ("\n", lines) + "\n"));
		}

		/// <summary>
		/// Runs with a stand-in xdg-open first on PATH (the opener .NET hands files to on Linux)
		/// that records each path it is given.
		/// </summary>
		static string Run (AppRun app, TextReader input)
		{
			string bin = app.Path2 ("bin");
			Directory.CreateDirectory (bin);
			string opener = Path.Combine (bin, "xdg-open");
			// The shell script appends its first argument as one line to opened.txt next to it.
			File.WriteAllText (opener, "#!/bin/sh\necho \"$1\" >> \"" + Path.Combine (bin, "opened.txt") + "\"\n");
			// Unix file modes are not settable on Windows, so the execute bit is only given
			// elsewhere.
			if (!OperatingSystem.IsWindows ())
				File.SetUnixFileMode (opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			string oldPath = Environment.GetEnvironmentVariable ("PATH");
			try {
				// ':' is the Unix PATH separator, and putting bin first makes the program find
				// this opener before any other.
				Environment.SetEnvironmentVariable ("PATH", bin + ":" + oldPath);
				return app.Run (input);
			}
			finally {
				// PATH is restored even when the program's Main throws.
				Environment.SetEnvironmentVariable ("PATH", oldPath);
			}
		}

		static string[] Opened (AppRun app)
		{
			string path = app.Path2 ("bin", "opened.txt");
			// A missing file means the opener was never run.
			return File.Exists (path) ? File.ReadAllLines (path) : new string[0];
		}

		/// <summary>
		/// The archive's folder under the destination's date folder, found by listing: the date's
		/// name depends on the culture and may even hold a '/'.
		/// </summary>
		static string ArchiveFolder (string dest)
		{
			// Single throws on zero or several matches, so each destination must hold exactly one
			// run's output.
			return Directory.GetDirectories (dest, "a.olm", SearchOption.AllDirectories).Single ();
		}

		/// <summary>The first column of a CSV file after its header; none when the file is missing.</summary>
		static string[] Addresses (params string[] path)
		{
			string file = Path.Combine (path);
			if (!File.Exists (file))
				return new string[0];
			string[] lines = File.ReadAllLines (file);
			Assert.Equal (Header, lines [0]);
			// Only the first comma-separated field is kept, which is the address.
			return lines.Skip (1).Select (line => line.Split (',') [0]).ToArray ();
		}

		static string SavingLog (AppRun app)
		{
			return File.ReadAllText (app.Path2 ("Desktop", "TalsaTix", "OLMAddExtractor", "SavingLog.txt"));
		}

		/// <summary>Script lines, one of which is held back until a condition holds (at most a minute).</summary>
		internal class HeldInput : TextReader
		{
			readonly Queue<string> lines;
			readonly string held;
			readonly Func<bool> ready;

			public HeldInput (string[] lines, string held, Func<bool> ready)
			{
				this.lines = new Queue<string> (lines);
				this.held = held;
				this.ready = ready;
			}

			public override string ReadLine ()
			{
				// Null ends input as a console at end of file would.
				if (lines.Count == 0)
					return null;
				string line = lines.Dequeue ();
				// Only a line equal to the held one waits, polling every 10 ms for at most 6000
				// rounds (60 seconds), then it is passed on even if the condition never became
				// true.
				for (int i = 0; line == held && i < 6000 && !ready (); i++)
					Thread.Sleep (10);
				return line;
			}
		}
	}
}
