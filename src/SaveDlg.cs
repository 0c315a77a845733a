using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace MsgViewer
{
	/// <summary>
	/// The extraction dialog, opened from the toolbar's Extract item. It writes the destination
	/// and the filter choices to Constants, then posts "From SaveDlg Prep" (the view controller
	/// collects the checked folders and sets iContinueFlag to 1 when there are none) and, while
	/// iContinueFlag is still 0, "From SaveDlg", which starts the extraction.
	/// </summary>
	[Register ("SaveDlg")]
	public class SaveDlg : NSViewController
	{
		[Outlet] NSTextField DestPathText { get; set; }
		[Outlet] NSButton FilterCheck { get; set; }
		[Outlet] NSButton FromCheck { get; set; }
		[Outlet] NSButton FromContainsCheck { get; set; }
		[Outlet] NSTextField FromText { get; set; }
		[Outlet] NSButton ToCheck { get; set; }
		[Outlet] NSButton ToContainsCheck { get; set; }
		[Outlet] NSTextField ToText { get; set; }
		[Outlet] NSButton CcCheck { get; set; }
		[Outlet] NSButton CcContainsCheck { get; set; }
		[Outlet] NSTextField CcText { get; set; }
		[Outlet] NSButton BccCheck { get; set; }
		[Outlet] NSButton BccContainsCheck { get; set; }
		[Outlet] NSTextField BccText { get; set; }
		[Outlet] NSButton BodyCheck { get; set; }
		[Outlet] NSButton BodyContainsCheck { get; set; }
		[Outlet] NSTextField BodyText { get; set; }
		[Outlet] NSButton SubjectCheck { get; set; }
		[Outlet] NSButton SubjectContainsCheck { get; set; }
		[Outlet] NSTextField SubjectText { get; set; }
		[Outlet] NSButton SizeCheck { get; set; }
		[Outlet] NSTextField SizeText { get; set; }
		[Outlet] NSPopUpButton SizeUnitPopup { get; set; }
		[Outlet] NSButton DateCheck { get; set; }
		[Outlet] NSTextField StartDateText { get; set; }
		[Outlet] NSTextField EndDateText { get; set; }
		[Outlet] NSButton AttachmentCheck { get; set; }

		public SaveDlg (IntPtr handle) : base (handle)
		{
		}

		[Action ("BrowseClick:")]
		void BrowseClick (NSObject sender)
		{
			try {
				NSOpenPanel dlg = NSOpenPanel.OpenPanel;
				dlg.CanChooseFiles = false;
				dlg.CanChooseDirectories = true;
				dlg.AllowsMultipleSelection = false;
				if (dlg.RunModal () == 1 && dlg.Urls.Length > 0)
					DestPathText.StringValue = dlg.Urls [0].Path;
			}
			catch (Exception e) {
				string message = string.Format ("{0} exception caught", e);
				Log.WriteErrorLog (" " + message + " in SD.BC01");
			}
		}

		[Action ("ExtractClick:")]
		void ExtractClick (NSObject sender)
		{
			try {
				string destPath = DestPathText.StringValue.Trim ();
				if (destPath.Length == 0) {
					new NSAlert () { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed (NSImageName.Caution), InformativeText = "Please select the destination folder.", MessageText = "Destination Missing" }.RunModal ();
					return;
				}
				// A size or date that does not parse stays 0 or 1 January of year 1.
				double size;
				double.TryParse (SizeText.StringValue, out size);
				DateTime startDate, endDate;
				DateTime.TryParse (StartDateText.StringValue, out startDate);
				DateTime.TryParse (EndDateText.StringValue, out endDate);

				Constants.FilterRoot = IsOn (FilterCheck);
				// Each field's check turns its filter on and the "containing" check limits it to
				// the text; with no text, every address of that field is taken.
				Constants.Check1 = IsOn (FromCheck);
				Constants.Check1Text = FromText.StringValue.Trim ();
				Constants.Check11 = IsOn (FromContainsCheck) == 1 && Constants.Check1Text.Length > 0 ? 1 : 0;
				Constants.Check2 = IsOn (ToCheck);
				Constants.Check21 = FillList (Constants.ToList, ToContainsCheck, ToText);
				Constants.Check3 = IsOn (CcCheck);
				Constants.Check31 = FillList (Constants.CcList, CcContainsCheck, CcText);
				Constants.Check4 = IsOn (BccCheck);
				Constants.Check41 = FillList (Constants.BccList, BccContainsCheck, BccText);
				Constants.Check9 = IsOn (BodyCheck);
				Constants.Check9Text = BodyText.StringValue.Trim ();
				Constants.Check91 = IsOn (BodyContainsCheck) == 1 && Constants.Check9Text.Length > 0 ? 1 : 0;
				Constants.Check5 = IsOn (SubjectCheck);
				Constants.Check5Text = SubjectText.StringValue.Trim ();
				Constants.Check51 = IsOn (SubjectContainsCheck) == 1 && Constants.Check5Text.Length > 0 ? 1 : 0;
				Constants.Check6 = IsOn (SizeCheck);
				Constants.Check6SizeDouble = size;
				Constants.Check6SizeType = (int)SizeUnitPopup.IndexOfSelectedItem;
				Constants.Check8 = IsOn (DateCheck);
				Constants.Check8SDate = startDate;
				Constants.Check8EDate = endDate;
				Constants.Check7 = IsOn (AttachmentCheck);

				Constants.savingDestPath = destPath;
				Constants.iContinueFlag = 0;
				NSNotificationCenter.DefaultCenter.PostNotificationName ("From SaveDlg Prep", null);
				if (Constants.iContinueFlag == 0) {
					NSNotificationCenter.DefaultCenter.PostNotificationName ("From SaveDlg", null);
					DismissController (this);
				}
			}
			catch (Exception e) {
				string message = string.Format ("{0} exception caught", e);
				Log.WriteErrorLog (" " + message + " in SD.EC01");
			}
		}

		[Action ("CancelClick:")]
		void CancelClick (NSObject sender)
		{
			DismissController (this);
		}

		static int IsOn (NSButton checkBox)
		{
			return checkBox.State == NSCellStateValue.On ? 1 : 0;
		}

		/// <summary>
		/// Clears the list, refills it from the comma-separated text and gives the "containing"
		/// flag: 1 only when that check is on and the list holds an entry.
		/// </summary>
		static int FillList (List<string> list, NSButton containsCheck, NSTextField text)
		{
			list.Clear ();
			foreach (string entry in text.StringValue.Split (',')) {
				if (entry.Trim ().Length > 0)
					list.Add (entry.Trim ());
			}
			return IsOn (containsCheck) == 1 && list.Count > 0 ? 1 : 0;
		}
	}
}
