/*
 * Removes checked nodes from the left-hand tree, drives the window chrome and progress display
 * around an export, and reads settings from the encrypted product config file. RemoveItem confirms
 * with the user, then calls DeleteNodes over the whole tree until a pass removes nothing, and ends
 * by unchecking every node with ResetNodes. removeFlag and deleteFlag are the state shared between
 * those walks. FromSaveDlgPrep gathers the checked items, and FromSaveDlg makes a dated
 * destination folder, hides the close button and starts bkThreadSavingOLM on a BackgroundWorker.
 * OnExportComplete and OnExportCompleteInCaseOfError restore the close button and report where the
 * output went.
 */
using System;
using System.IO;
using System.IO.Compression;
using Foundation;
using AppKit;
using CoreGraphics;
using System.ComponentModel;
using MsgViewer;
using System.Net.Mail;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Net.NetworkInformation;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.GZip;

namespace MsgViewer
{
	public partial class ViewController : NSViewController
	{
		#region Remove functionality
		/// <summary>
		/// Asks for confirmation only when some node is checked. With nothing checked it still runs
		/// the delete walk, which leaves removeFlag at zero and shows the no-selection alert
		/// instead. Exceptions are logged and swallowed, so a failure part way leaves whatever was
		/// already removed out of the tree.
		/// </summary>
		public void RemoveItem(NSObject sender)
		{
			try
			{
				bool hasCheckedNode = false;
				CheckForDeleteNodeSelection(nodeTree, ref hasCheckedNode);
				if(hasCheckedNode==true)
				{
					NSAlert removeConfirmAlert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), InformativeText = "Are you sure, you want to remove the selected item(s) from tree control.", MessageText = "Remove Confirmation"};
					removeConfirmAlert.AddButton("Yes");
					removeConfirmAlert.AddButton("No");
					// RunModal reports the buttons in the order they were added, so the second
					// button, No, maps to NSAlertButtonReturn.Second and aborts before anything is
					// touched.
					if(removeConfirmAlert.RunModal()==(int)NSAlertButtonReturn.Second)	// 1001 for NO
					{
						return;
					}
				}

				// removeFlag is only tested against zero below, so it must start at zero for each
				// removal request.
				removeFlag=0;

				// Seeded to 1 so the loop body runs at least once. DeleteNodes sets it back to 1
				// after each removal, because a removal ends that sibling scan early.
				deleteFlag=1;
				// Repeats full tree walks until a pass removes nothing.
				while(deleteFlag==1)
				{
					deleteFlag=0;
					DeleteNodes(nodeTree);
				}

				if(removeFlag==0)
				{
					NSAlert noSelectionAlert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), InformativeText = "Please select onr or more items to remove.", MessageText = "No Selection"};
					noSelectionAlert.RunModal();					
				}
				// Unchecks every remaining node, including DesktopRoot, so the next remove or
				// export starts with no selection.
				ResetNodes(nodeTree);
				RefreshTree();

			}
			catch(Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in VC.TOVC01");
			}
		}

		/// <summary>
		/// Stops descending at the first checked node found; hasCheckedNode is only ever set to true, so the
		/// caller must pass it in as false.
		/// </summary>
		public void CheckForDeleteNodeSelection(Node node, ref bool hasCheckedNode)
		{
			try
			{
				if(node.State==NodeState.Checked)
				{
					hasCheckedNode=true;
					return;
				}
				if(node.HasChildren)
				{
					// Only the subtree below a checked node is skipped; the other siblings are
					// still visited after hasCheckedNode becomes true.
					foreach(Node subNode in node.children)
						CheckForDeleteNodeSelection(subNode, ref hasCheckedNode);
				}
			}
			catch (Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in VC.DN01");
			}
		}
		public void ResetFooterStatus()
		{
			try
			{
				FooterLabelText.StringValue = " ";
			}
			catch (Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in VC.RFS01");
			}
		}
		/// <summary>
		/// Removes this node from its parent when it is checked, then sets deleteFlag so RemoveItem
		/// walks the tree again. The children are walked over a copy of the list, because a child
		/// that removes itself changes NodeList, and the children of a removed node are still
		/// visited so their archives leave the input list too.
		/// </summary>
		public void DeleteNodes(Node node)
		{
			try
			{
				// The sibling scan below counts this node again along with any other checked
				// siblings, so removeFlag is a non-zero marker rather than an exact count.
				if(node.State==NodeState.Checked)
					removeFlag++;
				
				if(node.State==NodeState.Checked && node.FullName!="DesktopRoot")		// DesktopRoot is a root node which we never need to remove
				{
					int siblingIndex=0;
					if(removeList.Count>0)
						removeList.Clear();
					// The parent's children are walked to find this node's position, so it can be
					// removed from NodeList by index.
					foreach(Node subNode in node.Parent.children)
					{
						if(subNode.State==NodeState.Checked)
						{
							removeFlag++;

							if(subNode.State==NodeState.Checked && node.Name==subNode.Name)
							{
								// When the removed node is the one whose messages fill the right
								// pane, the table, mail details and footer are cleared so nothing
								// from the removed item stays on screen.
								if(node.Name == curSelectedRowName)
								{
									tableDataSourceObj.TableList.Clear();		// delete messages from tableview
									ResetMailDetails();
									RPaneTable.ReloadData();
									ResetFooterStatus();
								}
								// Drops the entry keyed by FullName so the input list stays in
								// step with the tree.
								RemoveItemFromInputList(node.FullName);
								
								// siblingIndex counts every sibling, checked or not, so it is
								// the position of the matching node in the parent list; siblings
								// are matched by Name, so two siblings with the same name would
								// remove the first one.
								node.Parent.NodeList.RemoveAt(siblingIndex);
								
								// Signals RemoveItem to walk the tree again, since the remaining
								// checked nodes may not all have been reached in this pass.
								deleteFlag=1;
								RefreshTree();
								// Leaves the foreach right after the list was changed, before the
								// enumerator would advance over the modified collection.
								break;
							}
						}
						siblingIndex++;
					}
				}
				if(node.HasChildren)
				{
					foreach(Node subNode in new System.Collections.Generic.List<Node>(node.children))
						DeleteNodes(subNode);
				}
			}
			catch (Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in VC.DN01");
			}
		}
		public void ResetNodes(Node node)
		{
			try
			{
				// Every node is unchecked whatever its state, walking depth first through all
				// children.
				node.State = NodeState.Unchecked;
				if(node.HasChildren)
				{
					foreach(Node subNode in node.children)
						ResetNodes(subNode);
				}
			}
			catch (Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in VC.RN01");
			}
		}

		#endregion

		#region Get mail icon change display
		public void ShowStatus(string text)
		{
			StatusText.StringValue = text;
		}

		/// <summary>
		/// The argument is ignored; the status text is always emptied.
		/// </summary>
		public void HideStatus(string text)
		{
			StatusText.StringValue = "";
		}
		#endregion

		#region ProgressBar
		public void ShowProgressBar()
		{
			try
			{
				// WaitCursor serves as the busy indicator; starting and stopping it only toggles
				// its animation.
				WaitCursor.StartAnimation(this);
			}
			catch (Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in VC.SPB01");
			}
		}

		public void HideProgressBar()
		{
			try
			{
				WaitCursor.StopAnimation(this);
			}
			catch (Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in VC.HPB01");
			}
		}
		#endregion

		#region PostActivation
		public void PostActivation()
		{
			// Any value other than "2", including the "1" returned when the file is missing or
			// unreadable, gives the demo title.
			strProductType = ReadEntryFromConfigFile(Constants.CONFIGFILE, "PType:");
			if (strProductType == "2")
			{
				try
				{
					SetWindowTitle(Constants.STANDARD_PRODUCTNAME);
				}
				catch (Exception ex)
				{
					string s = String.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + s + " in VC.PA01");
				}
			}
			else
			{
				try
				{
					SetWindowTitle(Constants.PRODUCTNAMEDEMO);
				}
				catch (Exception ex)
				{
					string s = string.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + s + " in VC.PA02");
				}
			}
		}

		public void SetWindowTitle(string strTitle)
		{
			try
			{
				this.View.Window.Title = strTitle;
			}
			catch (Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in VC.SetWindowTitle func");
			}
		}
		#endregion

		#region ReadEntryFromConfigFile
		/// <summary>
		/// Each line is decrypted on its own, and the first one containing the key wins. The value
		/// is the text after the key's length: with key "PType:" and decrypted line "PType:2",
		/// Substring(6) gives "2". Returns "" when no line matches, and "1" when the file is absent
		/// or reading throws.
		/// </summary>
		public string ReadEntryFromConfigFile(string strFileName, string strDataToRead)
		{
			string strLocalData = "";
			try
			{
				// decrypt file & read
				string strReadFilePath = CONFIGFILEPATH + "/" + strFileName;
				string strRecord;
				if (!File.Exists(strReadFilePath))
				{
					return "1";
				}
				else
				{
					// file exists - read
					StreamReader srFile = new StreamReader(new FileStream(strReadFilePath, FileMode.Open, FileAccess.Read));
					while ((strRecord = srFile.ReadLine()) != null)
					{
						string decryptString = Security.Decrypt(strRecord, Constants.ENC_DEC_KEY);
						if (decryptString.Contains(strDataToRead))
						{
							strLocalData = decryptString.Substring(strDataToRead.Length);
							break;
						}
					}	
				}
			}
			catch (Exception ex)
			{
				// show message
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in RConfig");
				// The user sees this alert on any read or decrypt error, and the method then falls
				// back to "1" as well.
				NSAlert imageNameMat = new NSAlert() { AlertStyle = NSAlertStyle.Warning, MessageText = "ErrorCode008: Error in reading product config file. ", Icon = NSImage.ImageNamed (NSImageName.Caution) };
				imageNameMat.RunModal ();
				strLocalData = "1";
			}

			return strLocalData;
		}
		#endregion

		#region ExportFunction
		/// <summary>
		/// Both selection lists are emptied before GetSelectedItems runs, so inputListFin's count
		/// afterwards reflects only the current tree state.
		/// </summary>
		public void FromSaveDlgPrep(NSNotification nSNotification)
		{
			try
			{
				inputListFin.Clear();
				inputListFinRoot1.Clear();
				GetSelectedItems(nodeTree);
			}
			catch (Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in VC.FSD01");
			}

			try
			{
				if(inputListFin.Count <= 0)	// no files or folders selected
				{
					NSAlert noDetailsAlert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed (NSImageName.Caution), InformativeText = "You have not selected any file/folders. Please select olm file/folder(s) from left side tree explorer.", MessageText = "Details Missing" };
					noDetailsAlert.RunModal();
					// Constants.iContinueFlag is set only in the empty case and is not reset in
					// this method.
					Constants.iContinueFlag = 1;
					return;
				}
			}
			catch (Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in VC.FSD02");
			}
		}

		public void FromSaveDlg(NSNotification nSNotification)
		{
			try
			{
				// Items[1] is the second tab. If it is absent the exception is logged and the save
				// still proceeds.
				NSTabViewItem SECONDTAB = TabView.Items[1];
				TabView.Select(SECONDTAB);
			}
			catch (Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in VC.FSD03");
			}

			try
			{
				// A '/' in the chosen format would otherwise create nested folders under the
				// destination.
				DateTime curTime = DateTime.Now;
				// Index 15 picks one entry of the culture's format list, so the folder name
				// depends on the current culture; a '/' in it becomes '-', so it makes no
				// subfolders.
				string dateFolderName = curTime.GetDateTimeFormats()[15].Replace('/', '-');
				// Constants.savingDestPath is extended in place. The completion alerts and the
				// folder opened afterwards use this extended path.
				Constants.savingDestPath = Constants.savingDestPath + "/" + dateFolderName;
				// CreateDirectory also succeeds when the folder already exists, so a second export
				// in the same period reuses it.
				Directory.CreateDirectory(Constants.savingDestPath);
			}
			catch (Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in VC.FSD.04");
			}

			try
			{
				HideXButton();
			}
			catch (Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in VC.FSD05");
			}
			
			// The save runs on a pool thread through bkThreadSavingOLM. No completion handler is
			// attached here, so this method returns at once.
			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += new DoWorkEventHandler(bkThreadSavingOLM);
			worker.RunWorkerAsync();
		}

		public void HideXButton()
		{
			// Hiding the close button keeps the window from being closed through it while the
			// background save runs; ShowXButton restores it.
			this.View.Window.StandardWindowButton(NSWindowButton.CloseButton).Hidden = true;

		}

		public void ShowXButton()
		{
			this.View.Window.StandardWindowButton(NSWindowButton.CloseButton).Hidden = false;
		}

		#region Stop function
		public void ShowStopButton()
		{
			try
			{
				Tab22StopButton.Enabled = true;
			}
			catch (Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in VC.SSB01");
			}
		}
		#endregion



		#region OLM completion or abort
		public void OnExportComplete()
		{
			try
			{
				ShowXButton();
				try
				{
					Tab22StopButton.Enabled = false;
				}
				catch (Exception ex)
				{
					string s = String.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + s + " in VC.OEC0101");
				}

				NSAlert resultAlert;
				// bStopFlag, set by the stop path, chooses the aborted text over the completed
				// text; both mention the destination folder.
				if(bStopFlag == true)
				{
					resultAlert = new NSAlert() { AlertStyle = NSAlertStyle.Informational, InformativeText = "OLM file processing is aborted. Please check destination folder " + Constants.savingDestPath, Icon = NSImage.ImageNamed (NSImageName.Caution), MessageText = "Conversion Aborted" };
				}
				else
				{
					resultAlert = new NSAlert() { AlertStyle = NSAlertStyle.Informational, InformativeText = "OLM file processing is completed successfully. Please check destination folder " + Constants.savingDestPath, Icon = NSImage.ImageNamed (NSImageName.StatusAvailable), MessageText = "Conversion Complete" };
				}

			
				resultAlert.AddButton("Ok");
				resultAlert.AddButton("Cancel");
				// The return value is kept for the log prompt below, and the trial notice appears
				// after this alert when the product type is "1".
				nint nRetCode = resultAlert.RunModal();

				if (strProductType == "1")
				{
					NSAlert imagenameDemo = new NSAlert() { AlertStyle = NSAlertStyle.Informational, InformativeText = "This will extract first 25 items in trial edition. Purchase licensed edition for extracting all data.", Icon = NSImage.ImageNamed (NSImageName.StatusAvailable), MessageText = "Trial version" };
					imagenameDemo.RunModal();
				}

				// Only "Ok", the first button, opens the saving log, located under the Desktop
				// through PRODUCTNAMEDIR. UseShellExecute lets the system pick the viewer.
				if (nRetCode == (int)NSAlertButtonReturn.First)
				{
					// open log file if ok is pressed
					string filePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
					filePath = filePath + "/TalsaTix/" + Constants.PRODUCTNAMEDIR + "/SavingLog.txt";
					try
					{
						System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filePath) { UseShellExecute = true });
					}
					catch (Exception ex)
					{
						string s = String.Format("{0} exception caught", ex);
						Log.WriteErrorLog(" " + s+ " in OEC01");
					}
				}

				try
				{
					// The destination folder is opened whichever button was pressed.
					System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Constants.savingDestPath) { UseShellExecute = true });
				}
				catch (Exception ex)
				{
					string s = String.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + s + " in OEC02");
				}
			}
			catch (Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in OEC03");
			}
		}

		/// <summary>
		/// Shares OnExportComplete's flow except that the stop button is left as it is and the text
		/// always reports an incomplete run.
		/// </summary>
		public void OnExportCompleteInCaseOfError()
		{
			try
			{
				ShowXButton();

				NSAlert errorAlert;
				errorAlert = new NSAlert() { AlertStyle = NSAlertStyle.Informational, InformativeText = "OLM file processing is not complete due to some error. Please check destination folder " + Constants.savingDestPath, Icon = NSImage.ImageNamed (NSImageName.Caution), MessageText = "Aborted" };
				errorAlert.AddButton("Ok");
				errorAlert.AddButton("Cancel");
				nint nRetCode = errorAlert.RunModal();

				if (strProductType == "1")
				{
					NSAlert imagenameDemo = new NSAlert() { AlertStyle = NSAlertStyle.Informational, InformativeText = "This will extract first 25 items in trial edition. Purchase licensed edition for extracting all data.", Icon = NSImage.ImageNamed (NSImageName.StatusAvailable), MessageText = "Trial version" };
					imagenameDemo.RunModal();
				}
					
				if (nRetCode == (int)NSAlertButtonReturn.First)
				{
					// open log file if ok is pressed
					string filePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
					filePath = filePath + "/TalsaTix/" + Constants.PRODUCTNAMEDIR + "/SavingLog.txt";
					try
					{
						System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filePath) { UseShellExecute = true });
					}
					catch (Exception ex)
					{
						string s = String.Format("{0} exception caught", ex);
						Log.WriteErrorLog(" " + s + " in OECICOE01");
					}
				}

				try
				{
					System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Constants.savingDestPath) { UseShellExecute = true });
				}
				catch (Exception ex)
				{
					string s = String.Format("{0} exception caught", ex);
					Log.WriteErrorLog(" " + s + " in OECICOE02");
				}
			}
			catch (Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in OECICOE03");
			}
		}
		#endregion

		public bool GetEmailFromMessageBody(string body)
		{
			try
			{
				int searchFrom = 0;
				BodyList.Clear();
				while (true)
				{
					int index = body.IndexOf("@", searchFrom);
					if (index == -1)
						break;
					// Only spaces bound a token, so line breaks inside it are stripped below,
					// which joins the text on either side.
					int endIndex = body.IndexOf(" ", index);
					if (endIndex == -1)
						endIndex = body.Length;
					int spaceBefore = body.LastIndexOf(" ", index);
					// Searching resumes at the end of this token, so a token with two '@'
					// characters is added once.
					searchFrom = endIndex;


					string strItem = body.Substring(spaceBefore + 1, endIndex - spaceBefore - 1);
					strItem = strItem.Replace("\r", "");
					strItem = strItem.Replace("\n", "");
					BodyList.Add(strItem);
				}
				return true;
			}
			catch (Exception ex)
			{
				string s = String.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + s + " in VC.FIMB01");
				return false;
			}
		}

		#endregion
	}
}
