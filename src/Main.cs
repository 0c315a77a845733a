/*
 * Starts AppKit, then runs the application's event loop until it quits.
 */
using AppKit;

namespace MsgViewer
{
	static class MainClass
	{
		static void Main (string[] args)
		{
			NSApplication.Init ();
			NSApplication.Main (args);
		}
	}
}
