using System;
using AppKit;
using Foundation;

namespace MsgViewer
{
	/// <summary>
	/// The exit dialog of the main storyboard (identifier "ExitSBI"), shown by ShowExitDlg.
	/// </summary>
	[Register ("ExitDlg")]
	public class ExitDlg : NSViewController
	{
		public ExitDlg (IntPtr handle) : base (handle)
		{
		}
	}
}
