/*
 * Tests the archive tree through scripted sessions. Add File and Add Folder put .olm archives made
 * by MakeOlm under the Desktop node, adding one already present warns, and Remove drops checked
 * rows. Each test compares two views. One is the "tree" command's printout of row number, checkbox
 * and indent, which shows only the levels that are expanded. The other is Nodes, a walk of the
 * whole Node tree read from the view, which shows collapsed levels too.
 */
using System;
using System.Linq;
using Xunit;

namespace MsgViewer.Tests
{
	/// <summary>
	/// The tree: Add File, Add Folder, the checkboxes and Remove, through the toolbar.
	/// </summary>
	public class TreeTests
	{
		/// <summary>
		/// One sample message serves as every .xml entry; only the number of entries matters to the
		/// tree.
		/// </summary>
		static readonly string Mail = Samples.Mail ("Hello", "Ann <ann@x.com>", new[] { "bob@y.com" });

		/// <summary>
		/// Every node below the given one, children in name order: "Name [child child]".
		/// </summary>
		static string Nodes (Node node)
		{
			// A node without children prints as its bare name, which ends the recursion.
			if (!node.HasChildren)
				return node.Name;
			// Sorting by ordinal name makes the string independent of read order; for example,
			// Inbox with child Sub gives "Inbox (2 ) [Sub (1 )]".
			return node.Name + " [" + string.Join (" ", node.children.OrderBy (n => n.Name, StringComparer.Ordinal).Select (Nodes)) + "]";
		}

		static Node Root (AppRun app)
		{
			return AppRun.Get<Node> (app.View, "nodeTree");
		}

		[Fact]
		public void AddFileShowsEachArchiveWithItsFoldersAndXmlCounts ()
		{
			AppRun app = new AppRun ();
			// Archive a has two mails in Inbox, an attachment that starts with a byte-order mark,
			// one mail in Inbox/Sub, one in Sent, and an empty directory entry Accounts/Empty/.
			string a = app.MakeOlm ("in/a.olm", "Accounts/Inbox/m1.xml", Mail, "Accounts/Inbox/m2.xml", Mail,
				"Accounts/Inbox/com.microsoft.__Attachments/f.txt", "\uFEFFpayload", "Accounts/Inbox/Sub/m3.xml", Mail,
				"Accounts/Sent/m4.xml", Mail, "Accounts/Empty/", "");
			string b = app.MakeOlm ("in/b.olm", "Top/m.xml", Mail);

			// Both archives are picked in one Add File prompt; "wait" lets loading finish before
			// "tree" prints.
			string output = app.Run ("click Add File", a, b, "", "wait", "tree", "quit");

			// The number in parentheses counts .xml files directly in a folder: Accounts holds
			// none, so it shows (0 ), while Top shows (1 ).
			Assert.Contains ("0 [ ] Desktop\n1   [ ] " + a + "\n2     [ ] Accounts (0 )\n3   [ ] " + b + "\n4     [ ] Top (1 )\n", output);
			// Deeper levels stay collapsed on the screen; the attachment folder is left out.
			Assert.Equal ("Desktop [" + a + " [Accounts (0 ) [Empty (0 ) Inbox (2 ) [Sub (1 )] Sent (1 )]] " + b + " [Top (1 )]]", Nodes (Root (app)));
			// The archive is unpacked byte for byte: the attachment keeps its byte-order mark.
			Assert.Equal (new byte[] { 0xEF, 0xBB, 0xBF, (byte) 'p' }, System.IO.File.ReadAllBytes (app.Path2 ("tmp", "TalsaTix", "OLMViewer", "a.olm", "Accounts", "Inbox", "com.microsoft.__Attachments", "f.txt")).Take (4));
		}

		[Fact]
		public void AddFolderShowsItsArchivesUnderANodePerSubfolder ()
		{
			AppRun app = new AppRun ();
			app.MakeOlm ("box/one.olm", "F1/m.xml", Mail);
			app.MakeOlm ("box/s1/two.olm", "F2/m.xml", Mail, "F2/n.xml", Mail);
			app.MakeOlm ("box/s1/s2/three.olm", "F3/m.xml", Mail);
			string box = app.Path2 ("box");

			string output = app.Run ("click Add Folder", box, "", "wait", "tree", "quit");

			// The folder's own archive and its subfolder s1 become direct children of the box
			// node.
			Assert.Contains ("0 [ ] Desktop\n1   [ ] " + box + "\n2     [ ] one.olm\n3     [ ] s1\n", output);
			// Subfolders s1 and s2 become plain nodes that hold their archives, and two.olm's F2
			// counts its two mails.
			Assert.Equal ("Desktop [" + box + " [one.olm [F1 (1 )] s1 [s2 [three.olm [F3 (1 )]] two.olm [F2 (2 )]]]]", Nodes (Root (app)));
		}

		/// <summary>
		/// Each subfolder is matched among the children of the one above it, so a folder named
		/// like a deeper folder elsewhere gets its own node, whichever is read first.
		/// </summary>
		[Fact]
		public void AddFolderMatchesSubfoldersLevelByLevel ()
		{
			AppRun app = new AppRun ();
			app.MakeOlm ("box/a/b/x.olm", "F/m.xml", Mail);
			app.MakeOlm ("box/b/a/y.olm", "G/m.xml", Mail);
			string box = app.Path2 ("box");

			app.Run ("click Add Folder", box, "", "wait", "quit");

			Assert.Equal ("Desktop [" + box + " [a [b [x.olm [F (1 )]]] b [a [y.olm [G (1 )]]]]]", Nodes (Root (app)));
		}

		[Fact]
		public void FoldersAddedOneAfterTheOtherKeepTheirOwnSubfolderNodes ()
		{
			AppRun app = new AppRun ();
			app.MakeOlm ("x/2023/a.olm", "F/m.xml", Mail);
			app.MakeOlm ("y/2023/b.olm", "G/m.xml", Mail);
			string x = app.Path2 ("x"), y = app.Path2 ("y");

			app.Run ("click Add Folder", x, "", "wait", "click Add Folder", y, "", "wait", "quit");

			// Both folders contain a 2023 subfolder, yet each stays under its own top node rather
			// than merging.
			Assert.Equal ("Desktop [" + x + " [2023 [a.olm [F (1 )]]] " + y + " [2023 [b.olm [G (1 )]]]]", Nodes (Root (app)));
		}

		[Fact]
		public void AddingAnArchiveAlreadyInTheTreeWarns ()
		{
			AppRun app = new AppRun ();
			string a = app.MakeOlm ("in/a.olm", "Inbox/m.xml", Mail);
			string b = app.MakeOlm ("box/b.olm", "Inbox/m.xml", Mail);

			// The second Add File of a and the Add File of b, which already came in with box, are
			// the two additions that should warn.
			string output = app.Run ("click Add File", a, "", "wait", "click Add File", a, "", "wait",
				"click Add Folder", app.Path2 ("box"), "", "wait", "click Add File", b, "", "wait", "tree", "quit");

			string warning = "ALERT Already Exists: Selected file(s) already exists. Please select some other file(s). [1] OK\n";
			Assert.Equal (2, output.Split (warning).Length - 1);
			// The refused additions leave the tree unchanged: b appears only under box.
			Assert.EndsWith ("0 [ ] Desktop\n1   [ ] " + a + "\n2     [ ] Inbox (1 )\n3   [ ] " + app.Path2 ("box") + "\n4     [ ] b.olm\n", output);
		}

		[Fact]
		public void RemoveTakesTheCheckedItemsAwayAndTheyCanBeAddedAgain ()
		{
			AppRun app = new AppRun ();
			string a = app.MakeOlm ("in/a.olm", "Inbox/m.xml", Mail);
			string b = app.MakeOlm ("in/b.olm", "Top/m.xml", Mail);

			// Remove with nothing checked gives No Selection; then row 1, archive a, is checked
			// and removed, and a is added again after b.
			string output = app.Run ("click Add File", a, b, "", "wait", "click Remove", "", "check 1", "click Remove", "", "tree",
				"click Add File", a, "", "wait", "tree", "quit");

			Assert.Contains ("ALERT No Selection: Please select onr or more items to remove. [1] OK\n", output);
			Assert.Contains ("ALERT Remove Confirmation: Are you sure, you want to remove the selected item(s) from tree control. [1] Yes [2] No\n"
				+ "0 [ ] Desktop\n1   [ ] " + b + "\n2     [ ] Top (1 )\nOPEN files\n0 [ ] Desktop\n1   [ ] " + b + "\n2     [ ] Top (1 )\n3   [ ] " + a + "\n", output);
			// Removal frees the archive's path, so adding it again raises no duplicate warning.
			Assert.DoesNotContain ("Already Exists", output);
		}

		[Fact]
		public void RemovingAFolderReleasesTheArchivesInItsSubfolders ()
		{
			AppRun app = new AppRun ();
			app.MakeOlm ("box/one.olm", "F1/m.xml", Mail);
			string two = app.MakeOlm ("box/s1/two.olm", "F2/m.xml", Mail);

			// Row 1 is the box folder node; removing it must also free two.olm, which sits in
			// subfolder s1.
			string output = app.Run ("click Add Folder", app.Path2 ("box"), "", "wait", "check 1", "click Remove", "",
				"click Add File", two, "", "wait", "tree", "quit");

			Assert.DoesNotContain ("Already Exists", output);
			// After the folder is removed and two.olm is added again, only that archive's node
			// remains.
			Assert.EndsWith ("0 [ ] Desktop\n1   [ ] " + two + "\n2     [ ] F2 (1 )\n", output);
		}
	}
}
