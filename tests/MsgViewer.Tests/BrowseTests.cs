using System;
using System.Globalization;
using System.Linq;
using AppKit;
using Xunit;

namespace MsgViewer.Tests
{
	/// <summary>
	/// A tree click lists a folder's items in RPaneTable, a row click shows one item.
	/// Each archive holds one top-level folder, so it is tree row 2 (row 1 is the archive); a
	/// deeper folder is reached by opening the rows above it. The files of a folder are read in
	/// directory order, so rows of different files are matched wherever they stand.
	/// </summary>
	public class BrowseTests
	{
		static string Browse (AppRun app, string olm, params string[] then)
		{
			string[] script = new string[then.Length + 6];
			new[] { "click Add File", olm, "", "wait", "select TreeOutlineView 2", "wait" }.CopyTo (script, 0);
			then.CopyTo (script, 6);
			return app.Run (script);
		}

		// How the program shows an OLM time (read as UTC, shown in local time).
		static string Local (string time)
		{
			return TimeZoneInfo.ConvertTimeFromUtc (DateTime.Parse (time, CultureInfo.InvariantCulture), TimeZoneInfo.Local).ToString ();
		}

		[Fact]
		public void AMailFolderListsOneRowAMailAndTheArchiveRowEmptiesTheTable ()
		{
			AppRun app = new AppRun ();
			string olm = app.MakeOlm ("a.olm",
				"Inbox/m1.xml", Samples.Mail ("Hello", "Ann Lee <ann@acme.example>", new[] { "bob@roe.example" }, attachments: new[] { "report.txt=att0001" }),
				"Inbox/m2.xml", Samples.Mail ("Second", "bob@roe.example", new[] { "ann@acme.example" }, sent: "2024-03-05T10:00:00"),
				"Inbox/m3.xml", Samples.Mail ("Draft", "ann@acme.example", new[] { "bob@roe.example" }, sent: ""),
				"Inbox/com.microsoft.__Attachments/att0001", "report");

			string output = Browse (app, olm, "rows RPaneTable", "show", "select TreeOutlineView 1", "rows RPaneTable", "show", "quit");

			string sent1 = Local ("2024-03-04T09:30:00"), sent2 = Local ("2024-03-05T10:00:00");
			Assert.Contains ("\ntrue | \"Ann Lee\" <ann@acme.example> | bob@roe.example | Hello | " + sent1 + " | " + sent1 + "\n", output);
			Assert.Contains ("\nfalse | bob@roe.example | ann@acme.example | Second | " + sent2 + " | " + sent2 + "\n", output);
			// A draft without any time is listed too.
			Assert.Contains ("\nfalse | ann@acme.example | bob@roe.example | Draft | ", output);
			Assert.Contains ("FooterLabelText: Items: 3\n", output);
			// The archive row (not a folder): the table is emptied, only the titles print.
			Assert.Contains ("Attachment | From | To | Subject | Sent | Date\nTalsaTix", output);
			Assert.EndsWith ("FooterLabelText:  \nStatusText: \n", output);
		}

		[Fact]
		public void AContactsFileListsOneRowAContactAndARowClickShowsItsFields ()
		{
			AppRun app = new AppRun ();
			string olm = app.MakeOlm ("a.olm", "Address Book/Contacts.xml", Samples.Contacts (
				new[] { "FirstName=Ann", "LastName=Lee", "BusinessCompany=Acme Ltd", "BusinessTitle=Engineer", "BusinessHomePage=http://acme.example",
					"BusinessPhone=555-0100", "BusinessFax=555-0101", "HomePhone=555-0200", "CellPhone=555-0300",
					"HomeStreetAddress=2 Home St", "HomeCity=Hometown", "BusinessStreetAddress=1 Work Rd", "BusinessCity=Worktown", "Email=ann@acme.example" },
				new[] { "FirstName=Bob", "LastName=Roe", "Email=bob@roe.example" }));

			string output = Browse (app, olm, "rows RPaneTable", "select RPaneTable 0", "show", "quit");

			// Name parts are joined with a space each, empty ones included.
			Assert.Matches (@"Attachment \| Contact Name \| Email \| Subject \| Sent \| Date\nfalse \| Ann +Lee \| ann@acme\.example \|[ |]*\nfalse \| Bob +Roe \| bob@roe\.example \|", output);
			Assert.Contains ("FooterLabelText: Items: 2\n", output);
			Assert.Matches (@"\nConName2: Ann +Lee\n", output);
			Assert.Contains ("\nConCom2: Acme Ltd\nConJobT1: Job Title:\nConJobT2: Engineer\nConWAdd1: Web Page:\nConWAdd2: http://acme.example\n", output);
			Assert.Contains ("\nConHAdd2: 2 Home St, Hometown\nConBAdd1: Work Address:\nConBAdd2: 1 Work Rd, Worktown\n", output);
			Assert.Contains ("\nConBPh2: 555-0100\nConHPh1: Home Phone:\nConHPh2: 555-0200\nConMPh1: Mobile:\nConMPh2: 555-0300\n", output);
			Assert.Contains ("\nConEmail2: ann@acme.example\nConBFax1: Business Fax:\nConBFax2: 555-0101\n", output);
		}

		[Fact]
		public void ACalendarFileListsOneRowAnAppointmentAndARowClickShowsItsTimes ()
		{
			AppRun app = new AppRun ();
			string olm = app.MakeOlm ("a.olm", "Calendar/Calendar.xml", Samples.Calendar (
				new[] { "Summary=Planning", "StartTime=2024-03-04T09:30:00", "EndTime=2024-03-04T10:45:00", "Location=Room 4, east wing" },
				new[] { "Summary=Review", "StartTime=2024-03-05T08:00:00", "EndTime=2024-03-05T09:00:00", "StartTimeZone=(UTC+05:30) Chennai" }));

			string output = Browse (app, olm, "rows RPaneTable", "select RPaneTable 0", "show", "select RPaneTable 1", "show", "quit");

			Assert.Matches (@"Attachment \| Sender \| To \| Subject \| Sent \| Date\nfalse \|[^|\n]*\|[^|\n]*\| Planning \|[^\n]*\nfalse \|[^|\n]*\|[^|\n]*\| Review \|", output);
			Assert.Contains ("FooterLabelText: Items: 2\n", output);
			Assert.Contains ("\nTab1Sub: Planning\n", output);
			Assert.Contains ("\nCalStartTime2: " + new DateTime (2024, 3, 4, 9, 30, 0) + "\nCalEndTime1: End:\nCalEndTime2: " + new DateTime (2024, 3, 4, 10, 45, 0) + "\nCalLoc1: Location:\nCalLoc2: Room 4, east wing\n", output);
			// The "(UTC+05:30)" of the start time zone shifts both times.
			Assert.Contains ("\nTab1Sub: Review\n", output);
			Assert.Contains ("\nCalStartTime2: " + new DateTime (2024, 3, 5, 13, 30, 0) + "\nCalEndTime1: End:\nCalEndTime2: " + new DateTime (2024, 3, 5, 14, 30, 0) + "\n", output);
		}

		/// <summary>
		/// Stop pressed while a folder reads a large file that holds no item: the next folder
		/// still lists its mails.
		/// </summary>
		[Fact]
		public void AStopBeforeAnyItemIsListedLetsTheNextFolderList ()
		{
			AppRun app = new AppRun ();
			string junk = app.MakeOlm ("a.olm", "Junk/big.xml", "<emails>\n" + string.Concat (Enumerable.Repeat ("<x/>", 50000)) + "<<");
			string mail = app.MakeOlm ("b.olm", "Inbox/m1.xml", Samples.Mail ("Hello", "ann@acme.example", new[] { "bob@roe.example" }));
			string[] script = { "click Add File", junk, mail, "", "wait", "tree", "select TreeOutlineView 2", "click Stop", "1", "wait", "select TreeOutlineView 4", "wait", "rows RPaneTable", "quit" };

			// Stop is pressed once the folder's reading has started.
			Func<bool> reading = () => NSApplication.SharedApplication.MainWindow?.ContentViewController is ViewController view
				&& AppRun.Get<int> (view, "iTableThreadFlag") == 1 && AppRun.Get<NSButton> (view, "StopButton").Enabled;

			string output = app.Run (new ExtractionTests.HeldInput (script, "click Stop", reading));

			Assert.Contains ("\n2     [ ] Junk (1 )\n3   [ ] " + mail + "\n4     [ ] Inbox (1 )\n", output);
			Assert.Contains ("ALERT Stop", output);
			Assert.Contains ("\nfalse | ann@acme.example | bob@roe.example | Hello | ", output);
		}

		[Fact]
		public void AMailRowClickShowsTheHeadersAttachmentsAndBody ()
		{
			AppRun app = new AppRun ();
			// Mail lies below the account folder, as in an archive of Outlook for Mac.
			const string inbox = "Accounts/ann@acme.example/com.microsoft.__Messages/Inbox/";
			string olm = app.MakeOlm ("a.olm",
				inbox + "m1.xml", Samples.Mail ("Hello", "Ann Lee <ann@acme.example>", new[] { "Bob Roe <bob@roe.example>" }, new[] { "Cid Cc <cc@x.example>" },
					new[] { "Bea Bcc <bcc@x.example>" }, "Plain body", attachments: new[] { "report.txt=att0001", "notes.txt=att&0002" }),
				inbox + "m2.xml", Samples.Mail ("Html one", "bob@roe.example", new[] { "ann@acme.example" }, body: "<html><body><p>Hi there</p></body></html>", html: true),
				inbox + "com.microsoft.__Attachments/att0001", "report",
				inbox + "com.microsoft.__Attachments/att&0002", "notes");

			string output = app.Run ("click Add File", olm, "", "wait", "expand 2", "expand 3", "expand 4", "tree", "select TreeOutlineView 5", "wait",
				"select RPaneTable 0", "show", "select RPaneTable 1", "show", "quit");

			Assert.Contains ("\n5           [ ] Inbox (2 )\n", output);

			Assert.Contains ("\nTab1From: \"Ann Lee\" <ann@acme.example>\nTab1ToLabel: To:\nTab1To: \"Bob Roe\" <bob@roe.example>\nTab1CcLabel: Cc:\nTab1Cc: \"Cid Cc\" <cc@x.example>\nTab1BccLabel: Bcc:\nTab1Bcc: \"Bea Bcc\" <bcc@x.example>\nTab1SubLabel: Subject:\nTab1Sub: Hello\nTab1DateLabel: Date:\nTab1Date: " + Local ("2024-03-04T09:30:00") + "\n", output);
			// The second file's URL holds an escaped "&", which names the stored file with "&".
			Assert.Contains ("\nTab1Att: report.txt; notes.txt; \n", output);
			Assert.Contains ("\nMailBodyTextView: Plain body\n", output);
			// An HTML mail shows the text of its HTML body.
			Assert.Contains ("\nTab1Sub: Html one\n", output);
			Assert.Contains ("\nMailBodyTextView: Hi there\n", output);
		}
	}
}
