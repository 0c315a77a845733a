/*
 * Checks the entered key, asks the licence server, and only on acceptance stores the licensed
 * state and notifies the owner; every failure keeps the dialog open.
 */
using System;
using System.IO;
using AppKit;
using Foundation;

namespace MsgViewer
{
	/// <summary>
	/// The activation dialog, opened by the "Activation" segue. It sends the key to the licence
	/// server; on acceptance it writes "PType:2" to the config file, raises HideActButton and
	/// closes.
	/// </summary>
	[Register ("ActivateLicDlg")]
	public class ActivateLicDlg : NSViewController
	{
		public event EventHandler HideActButton;

		[Outlet]
		NSTextField KeyText { get; set; }

		public ActivateLicDlg (IntPtr handle) : base (handle)
		{
		}

		[Action ("ActivateClick:")]
		void ActivateClick (NSObject sender)
		{
			try {
				string key = KeyText.StringValue.Trim ();
				if (key.Length == 0) {
					new NSAlert () { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed (NSImageName.Caution), InformativeText = "Please enter the activation key.", MessageText = "Activation Key Missing" }.RunModal ();
					return;
				}
				string reply;
				// The server's reply becomes the alert text; returning keeps the dialog open with
				// the key still entered.
				if (!LicenseServer.ActivationServer.Activate (Constants.STANDARD_PRODUCTNAME, key, out reply)) {
					new NSAlert () { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed (NSImageName.Caution), InformativeText = reply, MessageText = "Activation Failed" }.RunModal ();
					return;
				}
				string configPath = Environment.GetFolderPath (Environment.SpecialFolder.UserProfile) + "/" + Constants.PRODUCTNAMEDIR;
				// CreateDirectory does nothing when the folder exists and lets the first
				// activation write its file.
				Directory.CreateDirectory (configPath);
				// WriteAllText replaces the whole file, so only this one encrypted line remains.
				File.WriteAllText (configPath + "/" + Constants.CONFIGFILE, Security.Encrypt ("PType:2", Constants.ENC_DEC_KEY) + "\n");
				HideActButton?.Invoke (this, EventArgs.Empty);
				DismissController (this);
			}
			catch (Exception e) {
				// Exceptions, such as a failed write, are only logged; the dialog stays open.
				string message = string.Format ("{0} exception caught", e);
				Log.WriteErrorLog (" " + message + " in ALD.AC01");
			}
		}

		[Action ("CancelClick:")]
		void CancelClick (NSObject sender)
		{
			DismissController (this);
		}
	}
}
