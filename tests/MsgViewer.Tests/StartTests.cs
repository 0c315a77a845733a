/*
 * Starts the program with a script of just "quit" and checks the start state: demo title first,
 * the first tab selected, Stop disabled and the Activate toolbar item enabled.
 */
using System;
using AppKit;
using Xunit;

namespace MsgViewer.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartsFromTheStoryboardInDemoModeOnTheViewerTab ()
		{
			AppRun app = new AppRun ();
			string output = app.Run ("quit");

			Assert.StartsWith ("TalsaTix OLM Email Address Extractor v25.12.1 (Demo)", output);
			NSTabView tabView = AppRun.Get<NSTabView> (app.View, "TabView");
			Assert.Same (tabView.Items [0], tabView.Selected);
			Assert.False (AppRun.Get<NSButton> (app.View, "StopButton").Enabled);
			Assert.True (AppRun.Get<NSToolbarItem> (app.MainWindow.WindowController, "ActivateButton").Enabled);
		}
	}
}
