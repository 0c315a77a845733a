/*
 * Controls the main window. It installs a delegate that asks before closing, and when the nib
 * loads it reads the product type from an encrypted config file to enable or disable the Activate
 * and Buy toolbar items. It also forwards the toolbar file actions to the content ViewController
 * and opens web pages with the default handler. AwakeFromNib must set CONFIGFILEPATH before
 * ReadEntryFromConfigFile runs, because the file path is built from it.
 */
using System;
using System.IO;
using AppKit;
using Foundation;
using CoreGraphics;
using System.Linq;
using System.Diagnostics;

namespace MsgViewer {
	[Register ("WindowController")]
	public class WindowController : NSWindowController {

		/// <summary>
		/// This is null until AwakeFromNib sets it. String concatenation treats null as empty, so
		/// an earlier read would look for "/Config.plist" at the file system root.
		/// </summary>
		public string CONFIGFILEPATH;			

		[Outlet]
		NSToolbarItem ActivateButton { get; set; }

		[Outlet]
		NSToolbarItem BuyButton { get; set; }

		// Class to handle your delegate
		public class MainWindowDelegate : NSWindowDelegate
		{
			public override bool WindowShouldClose (Foundation.NSObject sender)
			{
				var alert = new NSAlert() {
					AlertStyle = NSAlertStyle.Warning,
					InformativeText = "Are you sure, You want to exit?",
					Icon = NSImage.ImageNamed (NSImageName.Caution),
					MessageText = "Exit"
				};
				alert.AddButton("Ok");
				alert.AddButton("Cancel");

				nint result =  alert.RunModal();

				// Ok was added first, so it maps to NSAlertButtonReturn.First; any other result,
				// including Cancel, keeps the window open.
				if(result == (int)NSAlertButtonReturn.First)
				{				
					Constants.EXIT_STATUS = 1;
					return true;
				}
				else{
					Constants.EXIT_STATUS = 0;
					return false;
				}
			}
		}
		WindowController.MainWindowDelegate _delegate;

		#region Constructors

		// Called when created from unmanaged code
		public WindowController (IntPtr handle) : base (handle)
		{
			 // Created here so the field is set before WindowDidLoad assigns it as the window's
			 // delegate.
			 _delegate = new WindowController.MainWindowDelegate ();
		}

		#endregion
		public override void WindowDidLoad ()
		{
			Window.Delegate = _delegate;
		}
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			string foldername;

			foldername = System.Environment.GetFolderPath (System.Environment.SpecialFolder.UserProfile);			

			CONFIGFILEPATH = foldername + "/" + Constants.PRODUCTNAMEDIR ;

			// The read returns "1" when the file is missing or cannot be read, and "" when no line
			// holds the key. The two items therefore stay enabled only for a stored value of
			// exactly "1", a missing file or a read error.
			string s = ReadEntryFromConfigFile(Constants.CONFIGFILE, "PType:");
			if(s != "1")
			{
				ActivateButton.Enabled = false;
				BuyButton.Enabled = false;
			}
		}

		public override void PrepareForSegue (NSStoryboardSegue segue, Foundation.NSObject sender)
		{
			base.PrepareForSegue (segue, sender);
			try {
				switch (segue.Identifier) {
				case "Activation":
					// The dialog's HideActButton event is hooked only when the title contains
					// "(Demo)". If the destination is not an ActivateLicDlg, dlg is null and the
					// resulting exception is logged.
					if (!Window.Title.Contains ("(Demo)")) {
						return;
					}
					var dlg = segue.DestinationController as ActivateLicDlg;
					dlg.HideActButton += (s, e) => {
						((ViewController)ContentViewController).PostActivation ();
					};
					break;
				}
			}
			catch (Exception ex) {
				string strLog = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strLog + " in WC.PFSC01");
			}
		}

		[Export ("AddFileClick:")]
		void AddFileClick (Foundation.NSObject sender)
		{			
			//Toolbar add File Click
			((ViewController)ContentViewController).AddFiles(sender);
		}

		[Export ("RemoveItemClick:")]
		void RemoveItemClick (Foundation.NSObject sender)
		{
			//Toolbar remove item click
			((ViewController)ContentViewController).RemoveItem(sender);
		}			

		[Export ("AddFolderClick:")]
		void AddFolderClick (Foundation.NSObject sender)
		{						
			//Toolbar Add folder click
			((ViewController)ContentViewController).AddFolder(sender);
		}

		[Export ("TalsaTixClick:")]
		void TalsaTixClick (Foundation.NSObject sender)
		{			
			try {
				// UseShellExecute = true makes the system open the address with its default
				// handler; without it, Process.Start would try to run the string as a program
				// file.
				Process.Start(new ProcessStartInfo(Constants.WEBSITE) { UseShellExecute = true });
			}
			catch (Exception ex) {
				string strLog = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strLog + " in WC.MUC01");
			}
		}

		[Export ("BuyClick:")]
		void BuyClick (Foundation.NSObject sender)
		{
			try {
				Process.Start(new ProcessStartInfo(Constants.BUYURL) { UseShellExecute = true });			
			}
			catch (Exception ex) {
				string strLog = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strLog + " in WC.BC01");
			}
		}

		[Export ("HelpClick:")]
		void HelpClick (Foundation.NSObject sender)
		{			
			try {
				Process.Start(new ProcessStartInfo(Constants.HELPURL) { UseShellExecute = true });
			}
			catch (Exception ex) {
				string strLog = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strLog + " in WC.MUC01");
			}
		}

		public string ReadEntryFromConfigFile(string strFileName, string strDataToRead)
		{
			string s = "";
			try{
				string strFilePath = CONFIGFILEPATH + "/" + strFileName;

				if(!File.Exists(strFilePath))
				{					
					return "1";
				}
				StreamReader sr = new StreamReader(new FileStream(strFilePath, FileMode.Open, FileAccess.Read));
				string strLine;
				while((strLine = sr.ReadLine()) != null)
				{
					string strDecrLine = Security.Decrypt(strLine, Constants.ENC_DEC_KEY);
					// Contains matches the key anywhere in the line, but Substring removes the
					// key's length from the start, so the key is expected at the beginning. For
					// example, "PType:1" with "PType:" (6 characters) gives "1". The first
					// matching line wins.
					if(strDecrLine.Contains(strDataToRead))
					{						
						s = strDecrLine.Substring(strDataToRead.Length);
						break;
					}
				}
			}
			catch (Exception ex) {
				string strLog = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strLog + " in WC.REFCF01");
				NSAlert alert = new NSAlert()
				{
					AlertStyle = NSAlertStyle.Warning,
					MessageText = "ErrorCode008: Error in reading product config file. " ,								
					Icon = NSImage.ImageNamed (NSImageName.Caution)
				};
				alert.RunModal();
				// After the alert, the read falls back to "1", the same answer as a missing file.
				s = "1";
			}
			return s;
		}

		void ReleaseDesignerOutlets ()
		{
			// Each outlet is disposed and cleared only if it is still set, so a repeated call does
			// nothing.
			if (ActivateButton != null) {
				ActivateButton.Dispose ();
				ActivateButton = null;
			}

			if (BuyButton != null) {
				BuyButton.Dispose ();
				BuyButton = null;
			}
		}
	}
}
