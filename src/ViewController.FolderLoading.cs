/*
 * Builds a navigation tree of folders and .olm files from the folders the user picked, and loads
 * one folder's XML item files into the message table. Both loaders are background-worker handlers
 * that send UI work to the main thread. FillDataForTree walks each picked folder and uses FindNode
 * and getSubDirInfo to reuse or create subfolder nodes along each file's relative path. It then
 * extracts the file, fills the file's subtree and links the node in. DisplayMsgInTable reads each
 * top-level .xml file and counts messages. Both watch the shared stopFlag and, on finishing, clear
 * their busy flag and queue resets of the progress bar, footer and stop button.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Foundation;
using AppKit;
using CoreGraphics;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;

namespace MsgViewer
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Walks down from node along the folders of the path below root, leaving out the last
		/// segment, which is taken as the file name. On a match it returns 1, leaves node on the
		/// deepest matched folder and sets foundLevel to the number of matched segments. Example:
		/// root "/a", folder "/a/x/y/f.olm", and only "x" exists below node: foundLevel is 1 and
		/// node is the "x" node. With no match it returns 0 and node is left null.
		/// </summary>
		public int FindNode(ref Node node, string root, string folder, ref int foundLevel)
		{
			try
			{
				// Removing root.Length + 1 characters drops the root and the separator after it,
				// so folder must begin with root plus one character or Remove throws.
				string[] segments = folder.Remove(0, root.Length + 1).Split('/');
				int nLen = segments.Length;
				int j = 0;
				foundLevel = 0;
				Node lastMatch = null;

				// Each segment is searched among the children of the node matched for the previous
				// one, so a later segment only matches directly below the earlier match.
				for (j = 0; j < nLen - 1; j++)
				{
					node = node.children.FirstOrDefault(subnode => subnode.Name == segments[j]);
					// A miss stops the walk but keeps the last match in lastMatch, so a partial prefix
					// still counts as found.
					if (node == null)
					{
						break;
					}
					lastMatch = node;


					foundLevel++;
				}
				// node may be null here after a miss, so it is reset from lastMatch before
				// returning.
				if (foundLevel > 0)
				{
					node = lastMatch;
					return 1;
				}
				else
				{
					return 0;
				}
			}
			catch (Exception ex)
			{
				// A thrown exception, such as a folder path shorter than root, gives the same
				// result as no match.
				string valString = (String.Format("{0} exception caught", ex));
				Log.WriteErrorLog(" " + valString + " in VC.FindNode func");
				return 0;
			}
		}


		/**************************************************************
		 *  Function : getSubDirInfo 
		 *  Description : It will return an array for dir names
		 * *******************************************************/
		public string[] getSubDirInfo(string root, string file)
		{
			try
			{
				int rootLen = root.Length;

				// Gives every segment below root, with the file name last. Example: root "/a",
				// file "/a/x/f.olm" gives ["x", "f.olm"].
				return (file.Remove(0, rootLen + 1).Split('/'));
			}
			catch (Exception ex)
			{
				// A null return makes FillDataForTree skip the file.
				string valString = (String.Format("{0} exception caught", ex));
				Log.WriteErrorLog(" " + valString + " in VC.getSubDirInfo func");
				return null;
			}
		}


		/// <summary>
		/// Runs as the DoWork handler. It reads the picked URLs from nSArrays and builds one
		/// top-level node per URL, with folder and file nodes below it.
		/// </summary>
		public void FillDataForTree(object sender, DoWorkEventArgs e)
		{
			try
			{
				// Cleared at the start, so the list holds only the .olm files kept by this run.
				inputOLMFilesList.Clear();
				foreach (NSUrl url in nSArrays)
				{
					if(stopFlag == 1)
					{
						break;
					}
					string selPath = url.Path;
					// The search is recursive and lazy, so files are found while the loop below
					// runs.
					var olmFiles = System.IO.Directory.EnumerateFiles(selPath, "*.olm", SearchOption.AllDirectories);

					Node parentNode = new Node(selPath, selPath, "", 1, 1, 0);
					if (parentNode == null)
					{
						var alert = new NSAlert() { AlertStyle = NSAlertStyle.Critical, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Memory allocation error during dir1 Tree creation." };
						alert.RunModal();
						Log.WriteErrorLog("FileInfo: " + selPath + " Memory allocation error in VC.FDFT01");
						AddFolderFlag = 0;
						BeginInvokeOnMainThread(() => { HideProgressBar(); });
						BeginInvokeOnMainThread(() => { ClearFooterStatusText(); });
						BeginInvokeOnMainThread(() => { DisableStopButton(); });
						stopFlag = 0;
						return;
					}
					parentNode.Parent = this.nodeTree;
					parentNode.State = NodeState.Unchecked;
					// InvokeOnMainThread waits until the main thread has added the node, so the
					// outline never reads a list that is being changed from this thread.
					InvokeOnMainThread(() => { this.nodeTree.NodeList.Add(parentNode); });
					// folderNode stays on the picked folder's node, while parentNode is moved down
					// as subfolder nodes are created for each file.
					Node folderNode = parentNode;
					foreach (string file in olmFiles)
					{
						try
						{
							if (stopFlag == 1)
							{
								break;
							}

							FileInfo fileInfo = new FileInfo(file);
							// Empty files are skipped before they are listed or given a node.
							if (fileInfo.Length <= 0)
							{
								continue;
							}


							// Example: selPath "/a" and file "/a/x/f.olm" give "x/f.olm", which is
							// passed on to FillTreeFromOLMFile.
							var relativeFilePath = file.Substring(selPath.Length + 1);


							inputOLMFilesList.Add(file);

							Node myHitNode = folderNode;

							int foundLevel = 0;

							// myHitNode starts at the selected folder's node, so the first segment
							// searched is a subfolder below it; a subfolder node already made for
							// this folder lets this file reuse it.
							int found = FindNode(ref myHitNode, selPath, file, ref foundLevel);


							// subfolderNode defaults to the selected folder's node, so a file sitting directly
							// in the selected folder is attached to that node when no subfolder nodes
							// are made.
							Node subfolderNode = folderNode;
							string[] subDirs = getSubDirInfo(selPath, file);
							if (subDirs == null)
							{
								continue;
							}

							// A partial match reuses the deepest existing folder node and creates
							// only the segments from index foundLevel up to the one before the
							// file name. Example: ["x", "y", "f.olm"] with foundLevel 1 creates
							// only "y" under "x". If every folder already exists, the loop creates
							// nothing and the file goes under the matched node.
							if (found == 1)
							{
								subfolderNode = parentNode = myHitNode;
								for (Int32 m = foundLevel; m < subDirs.Length - 1; m++)
								{
									subfolderNode = new Node(subDirs[m], subDirs[m], "", 1, 1, 0);

									if (subfolderNode == null)
									{
										var alert = new NSAlert() { AlertStyle = NSAlertStyle.Critical, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Memory allocation error during dir2 Tree creation." };
										alert.RunModal();
										Log.WriteErrorLog("FileInfo1: " + selPath + "FileInfo2: " + file + " Memory allocation error in VC.FDFT02");
										AddFolderFlag = 0;
										BeginInvokeOnMainThread(() => { HideProgressBar(); });
										BeginInvokeOnMainThread(() => { ClearFooterStatusText(); });
										BeginInvokeOnMainThread(() => { DisableStopButton(); });
										stopFlag = 0;
										return;
									}
									subfolderNode.State = NodeState.Unchecked;
									subfolderNode.Parent = parentNode;
									// The call is synchronous, so the lambda reads parentNode
									// before the next line moves it to the new node.
									InvokeOnMainThread(() => { parentNode.NodeList.Add(subfolderNode); });
									parentNode = subfolderNode;
								}
							}
							else
							{
								// With no match, the whole chain of folders is built from the
								// picked folder down. It stops at the first segment equal to the
								// file's name.
								parentNode = folderNode;
								foreach (string segment in subDirs)
								{
									if (segment == fileInfo.Name)
									{
										break;
									}
									subfolderNode = new Node(segment, segment, " ", 1, 1, 0);
									if (subfolderNode == null)
									{
										var alert = new NSAlert() { AlertStyle = NSAlertStyle.Critical, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Memory allocation error during dir3 Tree creation." };
										alert.RunModal();
										Log.WriteErrorLog("FileInfo1: " + selPath + "FileInfo2: " + file + " Memory allocation error in VC.FDFT03");
										AddFolderFlag = 0;
										BeginInvokeOnMainThread(() => { HideProgressBar(); });
										BeginInvokeOnMainThread(() => { ClearFooterStatusText(); });
										BeginInvokeOnMainThread(() => { DisableStopButton(); });
										stopFlag = 0;
										return;
									}
									subfolderNode.State = NodeState.Unchecked;
									subfolderNode.Parent = parentNode;
									InvokeOnMainThread(() => { parentNode.NodeList.Add(subfolderNode); });
									parentNode = subfolderNode;
								}
							}
							Node fileNode;


							fileNode = new Node(new FileInfo(file).Name, file, "", 2, 1, 0);
							if (fileNode == null)
							{
								var alert = new NSAlert() { AlertStyle = NSAlertStyle.Critical, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Memory allocation error during dir4 Tree creation." };
								alert.RunModal();
								Log.WriteErrorLog(" Memory allocation error in VC.FDFT04");
								AddFolderFlag = 0;
								BeginInvokeOnMainThread(() => { HideProgressBar(); });
								BeginInvokeOnMainThread(() => { ClearFooterStatusText(); });
								BeginInvokeOnMainThread(() => { DisableStopButton(); });
								stopFlag = 0;
								return;
							}

							// Parent is set now, but the node is linked into subfolderNode only
							// after its contents are filled.
							fileNode.State = NodeState.Unchecked;
							fileNode.Parent = subfolderNode;

							var olmFolderPath = "";
							try
							{
								// If extraction throws, the error is logged and olmFolderPath
								// stays empty. FillTreeFromOLMFile is still called with that empty
								// path.
								olmFolderPath = OLMFolderExtractionWithContents(file);
							}
							catch (Exception ex)
							{
								string valString = (String.Format("{0} exception caught", ex));
								Log.WriteErrorLog(" " + valString + " in VC.AFT01");
							}
								
							try
							{ 
								FillTreeFromOLMFile(olmFolderPath, fileNode, relativeFilePath);
							}
							catch (Exception ex){
								string valString = (String.Format("{0} exception caught", ex));
								Log.WriteErrorLog(" " + valString + " in VC.AFT01");
							}
							// The file node is linked into the tree only after its contents are
							// filled, on the main thread, which alone changes the tree the outline
							// view reads; RefreshTree is then queued there.
							InvokeOnMainThread(() => { subfolderNode.NodeList.Add(fileNode); });
							BeginInvokeOnMainThread(() => { RefreshTree(); });
						}
						catch (Exception ex)
						{
							string valString = (String.Format("{0} exception caught", ex));
							Log.WriteErrorLog(" " + valString + " in VC.FDFT08");
						}
					}
				}
				// This is reached after all picked folders are done or after a stop. Both flags
				// are cleared so another load can begin.
				AddFolderFlag = 0;
				stopFlag = 0;
				BeginInvokeOnMainThread(() => { HideProgressBar(); });
				BeginInvokeOnMainThread(() => { ClearFooterStatusText(); });
				BeginInvokeOnMainThread(() => { DisableStopButton(); });
			}
			catch (Exception ex)
			{
				// Any failure outside the per-file handler ends the whole load. The busy flag is
				// cleared and the UI resets are still queued.
				string valString = (String.Format("{0} exception caught", ex));
				Log.WriteErrorLog(" " + valString + " in VC.FDFT09");
				AddFolderFlag = 0;
				BeginInvokeOnMainThread(() => { HideProgressBar(); });
				BeginInvokeOnMainThread(() => { ClearFooterStatusText(); });
				BeginInvokeOnMainThread(() => { DisableStopButton(); });
			}
		}

		public void ClearFooterStatusText()
		{
			FooterLabelText.StringValue = " ";
		}


		/// <summary>
		/// Blanks the header fields and their tooltips and the calendar fields. It hides the
		/// calendar and contact controls and empties the body text. Exceptions are logged and not
		/// rethrown.
		/// </summary>
		public void ResetMailDetails()
		{
			try
			{
				Tab1From.StringValue = " ";
				Tab1From.ToolTip = " ";

				Tab1To.StringValue = " ";
				Tab1To.ToolTip = " ";

				Tab1Sub.StringValue = " ";
				Tab1Sub.ToolTip = " ";

				Tab1Date.StringValue = " ";
				Tab1Date.ToolTip = " ";

				Tab1Cc.StringValue = " ";
				Tab1Bcc.StringValue = " ";
				Tab1Att.StringValue = " ";

				CalStartTime2.StringValue = " ";
				CalEndTime2.StringValue = " ";
				CalLoc2.StringValue = " ";



				DisableCalUI();
				DisableConUI();
				MailBodyTextView.TextStorage.MutableString.SetString((NSString)" ");

			}
			catch (Exception ex)
			{
				string valString = (String.Format("{0} exception caught", ex));
				Log.WriteErrorLog(" " + valString + " in VC.RMD01");
			}
		}

		/// <summary>
		/// Shows the same six calendar controls that DisableCalUI hides.
		/// </summary>
		public void EnableCalUI()
		{
			try
			{
				CalStartTime.Hidden = false;
				CalStartTime2.Hidden = false;
				CalEndTime1.Hidden = false;
				CalEndTime2.Hidden = false;
				CalLoc1.Hidden = false;
				CalLoc2.Hidden = false;

			}
			catch (Exception ex)
			{
				string valString = (String.Format("{0} exception caught", ex));
				Log.WriteErrorLog(" " + valString + " in VC.ECalUI01");
			}
		}

		public void DisableCalUI()
		{
			try
			{
				CalStartTime.Hidden = true;
				CalStartTime2.Hidden = true;
				CalEndTime1.Hidden = true;
				CalEndTime2.Hidden = true;
				CalLoc1.Hidden = true;
				CalLoc2.Hidden = true;
			}
			catch (Exception ex)
			{
				string valString = (String.Format("{0} exception caught", ex));
				Log.WriteErrorLog(" " + valString + " in VC.DCalUI01");
			}
		}


		/// <summary>
		/// Shows the 22 contact controls that DisableConUI hides. Any control added to one of the
		/// two methods must be added to the other.
		/// </summary>
		public void EnableConUI()
		{
			try
			{
				ConName1.Hidden = false;
				ConName2.Hidden = false;
				ConEmail1.Hidden = false;
				ConEmail2.Hidden = false;
				ConWAdd1.Hidden = false;
				ConWAdd2.Hidden = false;
				ConHAdd1.Hidden = false;
				ConHAdd2.Hidden = false;

				ConBAdd1.Hidden = false;
				ConBAdd2.Hidden = false;
				ConBFax1.Hidden = false;
				ConBFax2.Hidden = false;
				ConJobT1.Hidden = false;
				ConJobT2.Hidden = false;
				ConCom1.Hidden = false;
				ConCom2.Hidden = false;
				ConBPh1.Hidden = false;
				ConBPh2.Hidden = false;
				ConHPh1.Hidden = false;
				ConHPh2.Hidden = false;
				ConMPh1.Hidden = false;
				ConMPh2.Hidden = false;
			}
			catch (Exception ex)
			{
				string valString = (String.Format("{0} exception caught", ex));
				Log.WriteErrorLog(" " + valString + " in VC.ECUI01");
			}
		}
		public void DisableConUI()
		{
			try
			{

				ConName1.Hidden = true;
				ConName2.Hidden = true;
				ConEmail1.Hidden = true;
				ConEmail2.Hidden = true;
				ConWAdd1.Hidden = true;
				ConWAdd2.Hidden = true;
				ConHAdd1.Hidden = true;
				ConHAdd2.Hidden = true;

				ConBAdd1.Hidden = true;
				ConBAdd2.Hidden = true;
				ConBFax1.Hidden = true;
				ConBFax2.Hidden = true;
				ConJobT1.Hidden = true;
				ConJobT2.Hidden = true;
				ConCom1.Hidden = true;
				ConCom2.Hidden = true;
				ConBPh1.Hidden = true;
				ConBPh2.Hidden = true;
				ConHPh1.Hidden = true;
				ConHPh2.Hidden = true;
				ConMPh1.Hidden = true;
				ConMPh2.Hidden = true;
			}
			catch (Exception ex)
			{
				string valString = (String.Format("{0} exception caught", ex));
				Log.WriteErrorLog(" " + valString + " in VC.ECUI01");
			}
		}

		/// <summary>
		/// curMsgCount is read when this runs on the main thread, so the label can show a higher
		/// count than the one present when the call was queued.
		/// </summary>
		public void UpdateLoadingCountFooterLabel()
		{
			FooterLabelText.StringValue = "Loading ( " + curMsgCount + " )";
		}

		public void UpdateTotCountFooterLabel()
		{
			try
			{
				FooterLabelText.StringValue = "Items: " + curMsgCount;
			}
			catch (Exception ex)
			{
				string valString = (String.Format("{0} exception caught", ex));
				Log.WriteErrorLog(" " + valString + " in VC.SFS01");
			}
		}		
		public void UpdateZeroCountFooterLabel()
		{
			try
			{
				FooterLabelText.StringValue = "Items: 0";
			}
			catch (Exception ex)
			{
				string valString = (String.Format("{0} exception caught", ex));
				Log.WriteErrorLog(" " + valString + " in VC.SFS01");
			}
		}

		public void EnableStopButton()
		{
				StopButton.Enabled = true;
		}
		public void DisableStopButton()
		{
				StopButton.Enabled = false;
		}

		/// <summary>
		/// Runs as the DoWork handler with the folder path passed as arg.Argument. Only .xml files
		/// directly in that folder are read.
		/// </summary>
		public void DisplayMsgInTable(object sender, DoWorkEventArgs arg)
		{

			try
			{
				String folderPath = (String)arg.Argument;

				try
				{
					BeginInvokeOnMainThread(() => { EnableStopButton(); });
					BeginInvokeOnMainThread(() => { ShowProgressBar(); });
				}
				catch (Exception ex)
				{
							string valString = (String.Format("{0} exception caught", ex));
							Log.WriteErrorLog(" " + valString + " in VC.DMIT01");
				}

				// Reset before the loop, because the footer labels and the zero-item check read
				// this shared count.
				curMsgCount = 0;

				var xmlFiles = System.IO.Directory.EnumerateFiles(folderPath, "*.xml", SearchOption.TopDirectoryOnly);
				foreach (string selFileName in xmlFiles)
				{
					try
					{
						if (stopFlag == 1)
						{
							break;
						}

						var msgType = 0;


						try
						{
							// The returned code decides the handling: 0 counts as a message, 1 is
							// read as a contact and 2 as a calendar item. Other codes are ignored.
							// If ReadXMLFile throws, msgType stays 0 without being counted, so the
							// file is neither counted nor read as a contact or calendar item.
							msgType = ReadXMLFile(selFileName);
							try
							{
								if (msgType == 0)
								{
									curMsgCount++;

									BeginInvokeOnMainThread(() => { UpdateLoadingCountFooterLabel(); });
								}	
							}
							catch (Exception ex)
							{
								string valString = (String.Format("{0} exception caught", ex));
								Log.WriteErrorLog(" " + valString + " in VC.DMIT02");
							}

						}
						catch (Exception ex)
						{
							string valString = (String.Format("{0} exception caught", ex));
							Log.WriteErrorLog(" " + valString + " in VC.DMIT03");
						}
						if (msgType == 1)
						{
							//Contact	
							try
							{
								ReadContact(selFileName);

								if (stopFlag == 1)
								{
									// The break leaves the foreach, so a stop set while a contact
									// was being read ends the whole loop.
									break;
								}
							}
							catch (Exception ex)
							{
								string valString = (String.Format("{0} exception caught", ex));
								Log.WriteErrorLog(" " + valString + " in VC.DMIT05");
							}
						}
						if (msgType == 2) 
						{
							try
							{
								ReadCalendar(selFileName);


								if (stopFlag == 1)
								{
									// The stop check here ends the loop after a calendar read, in
									// the same way as for contacts.
									break;
								}
							}
							catch (Exception ex)
							{
								string valString = (String.Format("{0} exception caught", ex));
								Log.WriteErrorLog(" " + valString + " in VC.DMIT07");
							}
						}
					}
					catch (Exception ex)
					{
						string valString = (String.Format("{0} exception caught", ex));
						Log.WriteErrorLog(" " + valString + " in VC.DMIT08");
					}
				}

				//This will be triggered only if there are odd files without any attachments (without messages) or mail folders being selected which doesn't have any messages
				if (curMsgCount <= 0)
				{
					// Contacts and calendar items are not counted, so a folder that holds only
					// those also takes this path. That path returns before RefreshTable.
					BeginInvokeOnMainThread(() => { UpdateZeroCountFooterLabel(); });
					iTableThreadFlag = 0;
					stopFlag = 0;
					BeginInvokeOnMainThread(() => { HideProgressBar(); });
					BeginInvokeOnMainThread(() => { DisableStopButton(); });
					return;
				}

				// The refresh is queued before the total-count label, so the main thread runs them
				// in that order.
				BeginInvokeOnMainThread(() => { RefreshTable(); });

				iTableThreadFlag = 0;
				stopFlag = 0;

				BeginInvokeOnMainThread(() => { UpdateTotCountFooterLabel(); });
				BeginInvokeOnMainThread(() => { HideProgressBar(); });
				BeginInvokeOnMainThread(() => { DisableStopButton(); });
			}
			catch (Exception ex)
			{
				// The busy flag is cleared even on failure, so another table load can start.
				// ResetFooterStatus is queued in place of a count label.
				iTableThreadFlag = 0;
				BeginInvokeOnMainThread(() => { HideProgressBar(); });
				string valString = (String.Format("{0} exception caught", ex));
				Log.WriteErrorLog(" " + valString + " in VC.DMIT09");
				BeginInvokeOnMainThread(() => { DisableStopButton(); });
				BeginInvokeOnMainThread(() => { ResetFooterStatus(); });
			}
		}
	}
}
