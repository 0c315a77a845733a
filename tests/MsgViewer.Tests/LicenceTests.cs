/*
 * Drives the program through scripted AppRun sessions to check its licence behaviour. It covers
 * activation with an empty key and with a key the server refuses, and how a Config.plist under
 * OLMAddExtractor sets the title and the Activate and Buy toolbar items. It also checks the exit
 * confirmation and that Help passes Constants.HELPURL to the desktop opener. Each test uses its
 * own AppRun and asserts on the text Run returns and on controls fetched by name.
 */
using System;
using System.IO;
using System.Threading;
using AppKit;
using Xunit;

namespace MsgViewer.Tests
{
	public class LicenceTests
	{
		/// <summary>
		/// The title expected whenever no licence counts as valid; tests match it at the start of
		/// the output or just before the first window dump.
		/// </summary>
		const string Demo = "TalsaTix OLM Email Address Extractor v25.12.1 (Demo)";

		/// <summary>
		/// The config is written before any Run, so the program finds it when it starts.
		/// </summary>
		static AppRun WithConfig (params string[] lines)
		{
			AppRun app = new AppRun ();
			Directory.CreateDirectory (app.Path2 ("OLMAddExtractor"));
			File.WriteAllLines (app.Path2 ("OLMAddExtractor", "Config.plist"), lines);
			return app;
		}

		[Fact]
		public void ActivationRefusesAnEmptyKeyAndTheServerRefusesAKey ()
		{
			AppRun app = new AppRun ();
			// Activate is pressed with no key typed and again after typing ABCD-1234; the test
			// expects one alert for each case and no change to the licence state.
			string output = app.Run ("click Activate", "click Activate", "", "type KeyText ABCD-1234", "click Activate", "", "click Cancel", "show", "quit");

			Assert.Contains ("ALERT Activation Key Missing", output);
			Assert.Contains ("ALERT Activation Failed", output);
			// The text before the first Tab1FromLabel, printed by "show", must end with the demo
			// title, so the refused key left the title unchanged.
			Assert.EndsWith (Demo + "\n", output.Substring (0, output.IndexOf ("Tab1FromLabel")));
			// A refused activation must leave no Config.plist behind.
			Assert.False (File.Exists (app.Path2 ("OLMAddExtractor", "Config.plist")));
		}

		[Fact]
		public void ConfigLinesDecideTheTitleAndTheActivateAndBuyItems ()
		{
			// A line encrypted with Constants.ENC_DEC_KEY that holds PType:1 still leaves the
			// title in demo form and Buy enabled.
			AppRun trial = WithConfig (Security.Encrypt ("PType:1", Constants.ENC_DEC_KEY));
			Assert.StartsWith (Demo, trial.Run ("quit"));
			Assert.True (AppRun.Get<NSToolbarItem> (trial.MainWindow.WindowController, "BuyButton").Enabled);

			// A plain, unencrypted line makes ErrorCode008 the first output, and Activate stays
			// enabled.
			AppRun broken = WithConfig ("not a config line");
			string output = broken.Run ("", "", "quit");
			Assert.StartsWith ("ALERT ErrorCode008", output);
			Assert.True (AppRun.Get<NSToolbarItem> (broken.MainWindow.WindowController, "ActivateButton").Enabled);
		}

		[Fact]
		public void CloseAsksAndOnlyOkEndsTheProgram ()
		{
			AppRun app = new AppRun ();
			string output = app.Run ("close", "Cancel", "show", "close", "Ok", "show");

			// Splitting yields one more piece than there are matches, so Length - 1 counts the
			// alerts: both closes asked first.
			Assert.Equal (2, output.Split ("ALERT Exit: Are you sure, You want to exit?").Length - 1);
			// Only the "show" after Cancel prints the window; the one after Ok prints nothing
			// because the program has ended.
			Assert.Equal (1, output.Split ("Tab1FromLabel").Length - 1);
		}

		[Fact]
		public void HelpHandsTheHelpPageToTheDesktopOpener ()
		{
			AppRun app = new AppRun ();
			string bin = app.Path2 ("bin"), opened = app.Path2 ("opened.txt");
			Directory.CreateDirectory (bin);
			// A stub opener that writes its arguments to opened.txt; putting bin first on PATH
			// makes Help reach it.
			File.WriteAllText (Path.Combine (bin, "xdg-open"), "#!/bin/sh\necho \"$@\" > " + opened + "\n");
			File.SetUnixFileMode (Path.Combine (bin, "xdg-open"), (UnixFileMode)0x1ed);
			string oldPath = Environment.GetEnvironmentVariable ("PATH");
			try {
				Environment.SetEnvironmentVariable ("PATH", bin + ":" + oldPath);
				app.Run ("click Help", "quit");
				// The opener can finish after Run returns, so the test polls up to 50 times at 100
				// ms, about 5 seconds.
				for (int i = 0; i < 50 && !File.Exists (opened); i++)
					Thread.Sleep (100);
			}
			finally {
				Environment.SetEnvironmentVariable ("PATH", oldPath);
			}
			Assert.Equal (Constants.HELPURL, File.ReadAllText (opened).Trim ());
		}
	}
}
