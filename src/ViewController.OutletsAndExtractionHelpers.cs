/*
 * Binds the window's controls and button actions, and supplies the helpers an extraction run calls
 * as it works through selected files. GetSelectedItems walks the checked tree into inputListFin
 * and inputListFinRoot1, which stay index-aligned, and UpdateExportStatus later reads inputListFin
 * together with the per-file count and status lists. The progress helpers read the shared counters
 * iCurMessageCountGlobal and iFileCountForDisplay. The filter helpers answer yes or no for one
 * message's size, date or addresses, and the CSV writers append one address row at a time. Every
 * method catches its own exceptions and writes them to the error log with a short tag, so callers
 * see only a false result or no change.
 */
using System;
using System.IO;
using AppKit;
using Foundation;
using System.ComponentModel;
using Aspose.Email;

namespace MsgViewer
{
    public partial class ViewController : NSViewController
    {
        #region || Outlets ||
        /// <summary>
        /// The [Outlet] attribute connects each property to an interface element by its name, so
        /// renaming a property here breaks that connection unless the interface file is changed to
        /// match.
        /// </summary>
        [Outlet]
        private NSBox Box1 { get; set; }

        [Outlet]
        private NSTextField CalEndTime1 { get; set; }

        [Outlet]
        private NSTextField CalEndTime2 { get; set; }

        [Outlet]
        private NSTextField CalLoc1 { get; set; }

        [Outlet]
        private NSTextField CalLoc2 { get; set; }

        [Outlet]
        private NSTextField CalStartTime { get; set; }

        [Outlet]
        private NSTextField CalStartTime2 { get; set; }

        [Outlet]
        private NSTableColumn Col1 { get; set; }

        [Outlet]
        private NSTableColumn Col2 { get; set; }

        [Outlet]
        private NSTableColumn Col3 { get; set; }

        [Outlet]
        private NSTableColumn Col4 { get; set; }

        [Outlet]
        private NSTableColumn Col5 { get; set; }

        [Outlet]
        private NSTableColumn Col6 { get; set; }

        [Outlet]
        private NSTextField ConBAdd1 { get; set; }

        [Outlet]
        private NSTextField ConBAdd2 { get; set; }

        [Outlet]
        private NSTextField ConBFax1 { get; set; }

        [Outlet]
        private NSTextField ConBFax2 { get; set; }

        [Outlet]
        private NSTextField ConBPh1 { get; set; }

        [Outlet]
        private NSTextField ConBPh2 { get; set; }

        [Outlet]
        private NSTextField ConCom1 { get; set; }

        [Outlet]
        private NSTextField ConCom2 { get; set; }

        [Outlet]
        private NSTextField ConEmail1 { get; set; }

        [Outlet]
        private NSTextField ConEmail2 { get; set; }

        [Outlet]
        private NSTextField ConHAdd1 { get; set; }

        [Outlet]
        private NSTextField ConHAdd2 { get; set; }

        [Outlet]
        private NSTextField ConHPh1 { get; set; }

        [Outlet]
        private NSTextField ConHPh2 { get; set; }

        [Outlet]
        private NSTextField ConJobT1 { get; set; }

        [Outlet]
        private NSTextField ConJobT2 { get; set; }

        [Outlet]
        private NSTextField ConMPh1 { get; set; }

        [Outlet]
        private NSTextField ConMPh2 { get; set; }

        [Outlet]
        private NSTextField ConName1 { get; set; }

        [Outlet]
        private NSTextField ConName2 { get; set; }

        [Outlet]
        private NSTextField ConWAdd1 { get; set; }

        [Outlet]
        private NSTextField ConWAdd2 { get; set; }

        [Outlet]
        private NSTabView DownPaneTab { get; set; }

        [Outlet]
        private NSTextField FooterLabelText { get; set; }

        [Outlet]
        private NSView LeftPane { get; set; }

        [Outlet]
        private NSScrollView LeftPaneTree { get; set; }

        [Outlet]
        private NSScrollView MailBodyLabel { get; set; }

        [Outlet]
        private NSTextView MailBodyTextView { get; set; }

        [Outlet]
        private NSBox MainBox { get; set; }

        [Outlet]
        private NSProgressIndicator ProgressBar { get; set; }

        [Outlet]
        private NSTextField ProgressStatusText { get; set; }

        [Outlet]
        private NSView RightPane { get; set; }

        [Outlet]
        private NSTableView RPaneTable { get; set; }

        [Outlet]
        private NSSplitView SplitView { get; set; }

        [Outlet]
        private NSTextField StatusText { get; set; }

        [Outlet]
        private NSButton StopButton { get; set; }

        [Outlet]
        private NSTabViewItem Tab1 { get; set; }

        [Outlet]
        private NSTabViewItem Tab11 { get; set; }

        [Outlet]
        private NSTextField Tab1Att { get; set; }

        [Outlet]
        private NSTextField Tab1AttLabel { get; set; }

        [Outlet]
        private NSTextField Tab1Bcc { get; set; }

        [Outlet]
        private NSTextField Tab1BccLabel { get; set; }

        [Outlet]
        private NSBox Tab1Body { get; set; }

        [Outlet]
        private NSTextField Tab1BodyLabel { get; set; }

        [Outlet]
        private NSTextField Tab1Cc { get; set; }

        [Outlet]
        private NSTextField Tab1CcLabel { get; set; }

        [Outlet]
        private NSTextField Tab1Date { get; set; }

        [Outlet]
        private NSTextField Tab1DateLabel { get; set; }

        [Outlet]
        private NSTextField Tab1From { get; set; }

        [Outlet]
        private NSTextField Tab1FromLabel { get; set; }

        [Outlet]
        private NSTextField Tab1Sub { get; set; }

        [Outlet]
        private NSTextField Tab1SubLabel { get; set; }

        [Outlet]
        private NSTextField Tab1To { get; set; }

        [Outlet]
        private NSTextField Tab1ToLabel { get; set; }

        [Outlet]
        private NSTabViewItem Tab2 { get; set; }

        [Outlet]
        private NSTabViewItem Tab22 { get; set; }

        [Outlet]
        private NSButton Tab22StopButton { get; set; }

        [Outlet]
        private NSTableView Tab22Table { get; set; }

        [Outlet]
        private NSTableColumn Tab22TableColumn1 { get; set; }

        [Outlet]
        private NSTableColumn Tab22TableColumn2 { get; set; }

        [Outlet]
        private NSTableColumn Tab22TableColumn3 { get; set; }

        [Outlet]
        private NSTableColumn Tab22TableColumn4 { get; set; }

        [Outlet]
        private NSTabViewItem Tab3 { get; set; }

        [Outlet]
        private NSTabViewItem Tab4 { get; set; }

        [Outlet]
        private NSTabView TabView { get; set; }

        [Outlet]
        private NSTableColumn TreeColumn1 { get; set; }

        [Outlet]
        private NSOutlineView TreeOutlineView { get; set; }

        [Outlet]
        private NSProgressIndicator WaitCursor { get; set; }

        /// <summary>
        /// The selector string must match the action connected in the interface file, trailing
        /// colon included; the partial declarations below are implemented in the Button Events
        /// region.
        /// </summary>
        [Action("StopButtonClick:")]
        partial void StopButtonClick(NSObject sender);

        [Action("Tab22ShowReportsClick:")]
        partial void Tab22ShowReportsClick(NSObject sender);

        [Action("Tab22StopClick:")]
        partial void Tab22StopClick(NSObject sender);
        #endregion

        #region || Override Functions ||


        #endregion
        #region || Functions ||

        /// <summary>
        /// Refreshes the "done / total" label for the current file and then advances the progress
        /// bar.
        /// </summary>
        public void UpdateExtractionCount()
        {
            try
            {
                // Shows the running message count against the total for the file currently being
                // processed; iFileCountForDisplay is 1-based, so the list is read at index count -
                // 1. When it is 0, the index is -1 and the call throws into the catch below.
                ProgressStatusText.StringValue=iCurMessageCountGlobal.ToString()+" / "+TotMailCountList[iFileCountForDisplay - 1].ToString();

                // The bar is moved only when the current file has messages, so a file with a total
                // of 0 leaves the bar where it stands.
                if (TotMailCountList[iFileCountForDisplay-1] > 0)
                {
                    UpdateProgressBar();
                }
            }
            catch (Exception err)
            {
                string errMsg1 = string.Format("{0} exception caught", err);
                Log.WriteErrorLog(" " + errMsg1 + " in VC.UEC01");
            }
        }
        /// <summary>
        /// The bar value grows linearly with the processed count; for example ProgressValue 0.5 and
        /// 40 messages give 20.
        /// </summary>
        public void UpdateProgressBar()
        {
            try
            {
                ProgressBar.DoubleValue = ProgressValue * iCurMessageCountGlobal;                
            }
            catch (Exception err)
            {
                string errMsg1 = string.Format("{0} exception caught", err);
                Log.WriteErrorLog(" " + errMsg1 + " in UPB.01");
            }
        }

        /// <summary>
        /// Appends one CSV row of address, display name and original address string, writing the
        /// header first if the file does not exist yet.
        /// </summary>
        public void writeEmailAddr(string path, string file, MailAddress address)
        {
            // The display name falls back from DisplayName to User, and to an empty column when
            // both are null or empty.
            string displayName = string.Empty;
            if (address.DisplayName != null && address.DisplayName.Length > 0)
            {
                displayName = address.DisplayName;
            }
            else if (address.User != null && address.User.Length > 0)
            {
                displayName = address.User;
            }
            // The path is joined with "/" rather than Path.Combine, so a path that already ends in
            // "/" gets a doubled separator.
            string filePath = path + "/" + file;
            if (!File.Exists(filePath))
            {
                // WriteAllText with Encoding.UTF8 puts a byte order mark at the start of a new
                // file; later appends add rows without one.
                File.WriteAllText(filePath, "Email Address, Display Name, Email String", System.Text.Encoding.UTF8);
                File.AppendAllText(filePath, "\n");
                // Commas become spaces so a name cannot add columns: a display name "Sales, EU" is
                // written as "Sales  EU". The Address column is written as it is.
                string csvDisplayName = displayName.Replace(",", " ");
				string csvOriginalAddress = address.OriginalAddressString.Replace(",", " ");
				string csvRow = address.Address + "," + csvDisplayName + "," + csvOriginalAddress;
                File.AppendAllText(filePath, csvRow);
                File.AppendAllText(filePath, "\n");
            }
            else
            {
                string csvDisplayName = displayName.Replace(",", " ");
				string csvOriginalAddress = address.OriginalAddressString.Replace(",", " ");
				string csvRow = address.Address + "," + csvDisplayName + "," + csvOriginalAddress;
                File.AppendAllText(filePath, csvRow);
                File.AppendAllText(filePath, "\n");
            }
        }
            /// <summary>
            /// Writes the same raw string into all three columns, since a body address has no
            /// separate display name or original form. No comma replacement is done here.
            /// </summary>
            public void writeEmailAddrBody(string path, string file, string address)
            {
			
			string filePath = path + "/" + file;
			if (!File.Exists(filePath))
			{
				File.WriteAllText(filePath, "Email Address, Display Name, Email String", System.Text.Encoding.UTF8);
				File.AppendAllText(filePath, "\n");
				string csvRow = address + "," + address + "," + address;
				File.AppendAllText(filePath, csvRow);
				File.AppendAllText(filePath, "\n");
			}
			else
			{
				string csvRow = address + "," + address + "," + address;
				File.AppendAllText(filePath, csvRow);
				File.AppendAllText(filePath, "\n");
			}
		}
		public bool FindAddressInFromFList(string strName)
		{
			try
			{
				bool ret = true;
				if (FromListF.Count == 0)
				{
					ret = false;
				}
				else if (FromListF.Find(x => x.Contains(strName)) == null)
				{
					ret = false;
				}
				return ret;
			}
			catch (Exception err)
			{
				string errMsg1 = string.Format("{0} exception caught", err);
				Log.WriteErrorLog(" " + errMsg1 + " in VC.FFIFFL01");
				return false;
			}
		}
		/// <summary>
		/// Same substring test as FindAddressInFromFList, applied to BodyListF.
		/// </summary>
		public bool FindAddressInBodyFList(string strName)
		{
			try
			{
				bool ret = true;
				if (BodyListF.Count == 0)
				{
					ret = false;
				}
				else if (BodyListF.Find(x => x.Contains(strName)) == null)
				{
					ret = false;
				}
				return ret;
			}
			catch (Exception err)
			{
				string errMsg1 = string.Format("{0} exception caught", err);
				Log.WriteErrorLog(" " + errMsg1 + " in VC.FFIBFL.01");
				return false;
			}
		}

		/// <summary>
		/// Same substring test as FindAddressInFromFList, applied to ToListF.
		/// </summary>
		public bool FindAddressInToFList(string strName)
		{
			try
			{
				bool ret = true;
				if (ToListF.Count == 0)
				{
					ret = false;
				}
				else if (ToListF.Find(x => x.Contains(strName)) == null)
				{
					ret = false;
				}
				return ret;
			}
			catch (Exception err)
			{
				string errMsg1 = string.Format("{0} exception caught", err);
				Log.WriteErrorLog(" " + errMsg1 + " in VC.FFITFL01");
				return false;
			}
		}
		/// <summary>
		/// Same substring test as FindAddressInFromFList, applied to CcListF.
		/// </summary>
		public bool FindAddressInCcFList(string strName)
		{
			try
			{
				bool ret = true;
				if (CcListF.Count == 0)
				{
					ret = false;
				}
				else if (CcListF.Find(x => x.Contains(strName)) == null)
				{
					ret = false;
				}
				return ret;
			}
			catch (Exception err)
			{
				string errMsg1 = string.Format("{0} exception caught", err);
				Log.WriteErrorLog(" " + errMsg1 + " in VC.FFICFL01");
				return false;
			}
		}
		/// <summary>
		/// Same substring test as FindAddressInFromFList, applied to BccListF.
		/// </summary>
		public bool FindAddressInBccFList(string strName)
		{
			try
			{
				bool ret = true;
				if (BccListF.Count == 0)
				{
					ret = false;
				}
				else if (BccListF.Find(x => x.Contains(strName)) == null)
				{
					ret = false;
				}
				return ret;
			}
			catch (Exception err)
			{
				string errMsg1 = string.Format("{0} exception caught", err);
				Log.WriteErrorLog(" " + errMsg1 + " in VC.FFIBFL01");
				return false;
			}
		}
		/// <summary>
		/// Serializes the whole message to EML in memory and measures that length, so the figure
		/// includes headers and encoded attachments, not only the body text.
		/// </summary>
		public bool CheckSize(MailMessage message)
		{
			try
			{
				MemoryStream ms = new MemoryStream();
				message.Save(ms, SaveOptions.DefaultEml);
				var size = ms.Length;

				// Check6SizeType 1 scales the limit by 1024 and 2 by 1024 * 1024; any other value
				// leaves it as a byte count. For example, 2.5 with type 2 gives 2,621,440 bytes.
				var sizeLimit = Constants.Check6SizeDouble;
				if (Constants.Check6SizeType == 1)
				{
					sizeLimit *= 1024; // kilobytes
				}
				else if (Constants.Check6SizeType == 2)
				{
					sizeLimit = sizeLimit * 1024 * 1024; // megabytes
				}

				// Convert.ToInt64 rounds a fractional byte limit to the nearest whole number
				// instead of truncating it.
				var sizeLimitBytes = Convert.ToInt64(sizeLimit); // size in bytes

				// The comparison is strict, so a message exactly at the limit fails the check. A
				// save or conversion error also ends in the false below.
				if (size < sizeLimitBytes)
				{
					return true;
				}
			}
			catch (Exception err)
			{
				string errMsg1 = string.Format("{0} exception caught", err);
				Log.WriteErrorLog(" " + errMsg1 + " in CS001");
			}
			return false;
		}
		/// <summary>
		/// Compares calendar days only: the start day is included, the end day is excluded, and the
		/// time of day is dropped from all three values. A mail sent at 08:00 on the start day
		/// passes even if the start value holds 09:00, while any mail on the end day fails.
		/// </summary>
		public bool CheckDate(DateTime mailDate)
		{
			try
			{
				DateTime sDate = Constants.Check8SDate;
				DateTime eDate = Constants.Check8EDate;
				DateTime cDate = mailDate;

				DateTime startDay = new DateTime(sDate.Year, sDate.Month, sDate.Day);
				DateTime mailDay = new DateTime(cDate.Year, cDate.Month, cDate.Day);

				// A mail day before the start day skips the end check and falls through to false.
				if (DateTime.Compare(mailDay, startDay) >= 0)
				{
					DateTime endDay = new DateTime(eDate.Year, eDate.Month, eDate.Day);
					if (DateTime.Compare(mailDay, endDay) < 0)
					{
						return true;
					}
					else
					{
						return false;
					}

				}
				return false;
			}
			catch (Exception err)
			{
				string errMsg1 = string.Format("{0} exception caught", err);
				Log.WriteErrorLog(" " + errMsg1 + " in CD001");
				return false;
			}
		}

		/// <summary>
		/// Rebuilds the status table from scratch, with one row for each processed file up to
		/// iFileCountForDisplay.
		/// </summary>
		public void UpdateExportStatus()
		{
			try
			{
				// Clearing first means repeated calls never duplicate rows.
				Tab22DataSourceObj.Tab22TableList.Clear();
				for (int i=0; i < iFileCountForDisplay; i++)
				{
					// Each list is filled at its own pace during export, so a row is added only
					// when every list already holds an entry at that index.
					if(inputListFin.Count>=(i+1) && TotMailCountList.Count >= (i + 1) && TotExportedCountList.Count >= (i + 1) && TotEmailAddCountList.Count >= (i + 1) && ExportedStatusList.Count >= (i + 1))
						Tab22DataSourceObj.Tab22TableList.Add(new Tab22Table(inputListFin[i], TotMailCountList[i].ToString(), TotExportedCountList[i].ToString(), TotEmailAddCountList[i].ToString(), ExportedStatusList[i]));
				}
		
				// The data source and a new delegate are reassigned on every refresh before
				// ReloadData, so the table always reads the list that was just rebuilt.
				Tab22Table.DataSource=Tab22DataSourceObj;
				Tab22Table.Delegate= new Tab22TableDelegate(Tab22DataSourceObj);
				Tab22Table.ReloadData();
				// Keeps the row of the file currently being processed in view; with
				// iFileCountForDisplay at 0 the index is -1.
				Tab22Table.ScrollRowToVisible(iFileCountForDisplay - 1);
			}
			catch(Exception err)
			{
				string errMsg1 = string.Format("{0} exception caught", err);
				Log.WriteErrorLog(" " + errMsg1 + " in VC.UES01");
			}
		}

		/// <summary>
		/// Walks the tree depth first and collects every checked node whose itemFlag is 3, adding
		/// its full name and root at the same index of the two input lists.
		/// </summary>
		public void GetSelectedItems(Node node)
        {
			try
			{
                    // The "DesktopRoot" node itself is never collected, but its children are still
                    // visited by the loop below.
                    if (node.FullName == "DesktopRoot")
                    {
                    }
                    else if (node.HasChildren)
                    {
                        if (node.State == NodeState.Checked && node.itemFlag == 3)
                        {
							// The enumeration result is not kept; only the node's name and root
							// are recorded.
							Directory.EnumerateFiles(node.FullName, "*.xml", SearchOption.TopDirectoryOnly);
                            inputListFin.Add(node.FullName);
							inputListFinRoot1.Add(node.root);
						}
                    }
                    else if (node.State == NodeState.Checked && node.itemFlag == 3)
                    {
						Directory.EnumerateFiles(node.FullName, "*.xml", SearchOption.TopDirectoryOnly);
						inputListFin.Add(node.FullName);						
						inputListFinRoot1.Add(node.root);
					}

                // Each child call catches its own exceptions. A failure therefore skips only that
                // node's subtree, and its siblings are still visited.
                foreach (var item in node.children)
                {
                    GetSelectedItems(item);
                }
            }
			catch (Exception err)
			{
				string errMsg1 = string.Format("{0} exception caught", err);
				Log.WriteErrorLog(" " + errMsg1 + " in VC.GetSelectedItems func");
			}
		}

		/// <summary>
		/// Returns true only when the index is in SkipFileIndexList; an empty list returns false
		/// without searching.
		/// </summary>
		public bool FindIndexInSkipFileIndexList(int index)
		{
			try
			{
				bool ret = true;
				if (SkipFileIndexList.Count == 0)
				{
					ret = false;
				}
				else if (!SkipFileIndexList.Contains(index))
				{
					ret = false;
				}
				return ret;
			}
			catch (Exception err)
			{
				string errMsg1 = string.Format("{0} exception caught", err);
				Log.WriteErrorLog(" " + errMsg1 + " in VC.FindFileInInputListFin func");
				return false;
			}
		}

		#endregion
		#region || Events ||
		#region || Misc ||

		#endregion
		#endregion
		#region || Button Events ||
		/// <summary>
		/// Sets stopFlag to 1 only when the user confirms with Yes. Choosing No never resets a flag
		/// that was set earlier.
		/// </summary>
		partial void StopButtonClick(NSObject sender)
        {
			try
			{
				NSAlert alert = new NSAlert
				{
					AlertStyle = NSAlertStyle.Informational,
					InformativeText = "Are you sure, you want to stop the operation?",
					Icon = NSImage.ImageNamed(NSImageName.Caution),
					MessageText = "Stop"
				};

				alert.AddButton("Yes");// first one = 1000
				alert.AddButton("No"); // then 1001, etc ...

				// RunModal blocks until the alert closes, and the first added button ("Yes")
				// returns NSAlertButtonReturn.First.
				if (alert.RunModal() == (int)NSAlertButtonReturn.First)
				{
					stopFlag = 1;
				}
			}
			catch (Exception err)
			{
				string errMsg1 = string.Format("{0} exception caught", err);
				Log.WriteErrorLog(" " + errMsg1 + " in VC.SBC01");
			}
		}
        partial void Tab22ShowReportsClick(NSObject sender)
        {
			try
			{				
				// Opens the saving log at Desktop/TalsaTix/<PRODUCTNAMEDIR>/SavingLog.txt with the
				// default handler. If the file is missing, the failure only reaches the error log.
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop)+"/TalsaTix/"+Constants.PRODUCTNAMEDIR+"/SavingLog.txt") { UseShellExecute = true });
			}
			catch (Exception err)
			{
				string errMsg1 = string.Format("{0} exception caught", err);
				Log.WriteErrorLog(" " + errMsg1 + " in VC.T22SHC01");
			}
		}

        /// <summary>
        /// Sets bStopFlag, which is separate from the stopFlag set by StopButtonClick. Only the
        /// first button ("Ok") sets it, and Cancel leaves it unchanged.
        /// </summary>
        partial void Tab22StopClick(NSObject sender)
        {
			try
			{
				NSAlert alert = new NSAlert
				{
					AlertStyle = NSAlertStyle.Informational,
					InformativeText = "Are you sure, you want to stop ?",
					Icon = NSImage.ImageNamed(NSImageName.Caution),
					MessageText = "Abort"
				};

				alert.AddButton("Ok");// first one = 1000
				alert.AddButton("Cancel"); // then 1001, etc ...

				if (alert.RunModal() == (int)NSAlertButtonReturn.First)
				{
					bStopFlag = true;
				}
			}
			catch (Exception err)
			{
				string errMsg1 = string.Format("{0} exception caught", err);
				Log.WriteErrorLog(" " + errMsg1 + " in VC.T22SC01");
			}
		}
		#endregion
	}
}
