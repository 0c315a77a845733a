/*
 * Loads OLM archive files, which are read as zip archives, into a folder tree shown in an outline
 * view. Adding files starts one BackgroundWorker per selected archive. Each worker unpacks its
 * archive into a temporary folder named after the file, then walks the unpacked folders depth
 * first and adds a node per folder under that file's node, queueing tree refreshes to the main
 * thread. The workers share the stop flag, the running-worker counter and the "all queued" flag
 * with the add action, and the last worker to finish hides the progress bar and stop button. Setup
 * is split over AwakeFromNib (appearance colors), ViewDidLoad (notifications, root node, data
 * sources) and ViewWillAppear (config, window title, folders).
 */
#region Namespace
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic; /* List<> */
using System.ComponentModel; /* BackgroundWorker */
using Foundation; /* NSObject */
using AppKit; /* AppKit namespace is a complete wrapper around the system provided AppKit dynamic library */
using System.Runtime.InteropServices; /* DllImport */
using System.Threading.Tasks; /* Task */

using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using System.Runtime.CompilerServices;
#endregion

namespace MsgViewer
{
	[Register ("ViewController")]
	public partial class ViewController : NSViewController
	{
		#region VARIABLES
		public List<string> inputList = new List<string>();
		public List<string> inputListFin = new List<string>();
		/// <summary>
		/// Root of the folder tree, created in ViewDidLoad. AddFiles adds file nodes to its
		/// NodeList, and RefreshTree expands its children.
		/// </summary>
		protected Node nodeTree;
		TreeDataSource treeDataSourceObj;
		TableDataSource tableDataSourceObj;
		public List<int> removeList = new List<int>();
		/// <summary>
		/// Folder URLs picked in AddFolder, kept in a field because that worker is started without
		/// an argument.
		/// </summary>
		NSUrl[] nSArrays;
		int removeFlag = 0; int curMsgCount = 0;
		public List<string> filterList = new List<string>();
		public List<string> SkipFileNameList = new List<string>();
		public List<int> SkipFileIndexList = new List<int>();
		/// <summary>
		/// stopFlag set to 1 asks the extraction and tree-fill loops to stop at their next check.
		/// The add-file completion code sets it back to 0 once all workers are queued.
		/// </summary>
		int iTableThreadFlag = 0;  int stopFlag = 0;
		int deleteFlag = 0;
		string curSelectedRowName = "";
		string strTempFolder = ""; int strTempFolderLen = 0;
		/// <summary>
		/// AddFileThreadFlag is 0 while AddFiles is still queueing workers and 1 after.
		/// AddFileThreadCount counts workers still running and is changed with Interlocked; a
		/// non-zero count makes AddFiles refuse a new run.
		/// </summary>
		int AddFileThreadFlag = 0; int AddFileThreadCount = 0;
		/// <summary>
		/// Full paths of the OLM files added so far. It is used for duplicate checks, and its count
		/// is stored in each folder node.
		/// </summary>
		public List<string> inputOLMFilesList = new List<string>();
		public List<string> inputOLMFilesRootList = new List<string>();
		public List<string> ExportedItemName = new List<String>();
		public List<string> ExportedStatusList = new List<String>();

		public List<Int32> TotMailCountList = new List<Int32>();
		public List<Int32> TotExportedCountList = new List<Int32>();
		public List<Int32> TotEmailAddCountList = new List<Int32>();

		/* Newly Added On 8th Sep 2020 */
		public List<string> FromListF = new List<string>();
		public List<string> ToListF = new List<string>();
		public List<string> CcListF = new List<string>();
		public List<string> BccListF = new List<string>();
		/* End */
		public List<string> inputListFinRoot1 = new List<string>();

		public List<string> BodyList = new List<string>();
		public List<string> BodyListF = new List<string>();

		bool bStopFlag = false;
		string strConfigBasePath = "";
		/// <summary>
		/// Config folder path: the home folder plus the product directory, set in ViewWillAppear.
		/// </summary>
		string CONFIGFILEPATH = "";
		string strProductType = "";
		/* Variables for Tab 2 */
		Tab22TableDataSource Tab22DataSourceObj;
		int iFileCount = 0, iFileCountForDisplay = 0;
		int iExportedMailCount = 0;
		int iTotAttCount = 0;
		int iTotAttCountGlobal = 0;
		int iCurMessageCountGlobal = 0;
		double ProgressValue = 0;
		/// <summary>
		/// 1 while an AddFolder run is active, so a second click returns at once.
		/// </summary>
		int AddFolderFlag;
		/// <summary>
		/// Set when the view disappears; the next ViewWillAppear sees it, clears it and returns
		/// early.
		/// </summary>
		bool downFlag;
		/* End */

		/* For Dark Mode */
		int iBKMode = 0;
		NSStoryboard storyboard;
		NSViewController controller;
		NSWindow window;
		#endregion

		#region Constructors
		/// <summary>
		/// Used when the controller is created from the storyboard; the handle is the native object
		/// behind it.
		/// </summary>
		public ViewController (IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Runs when the controller is loaded from the storyboard, before ViewDidLoad. It picks the
		/// light or dark color set from the view's effective appearance and creates the table data
		/// source. Each block has its own try, so an error in one is logged with its own code and
		/// the rest still run.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			downFlag = false;

			/* BG Color, Text color setting for Dark mode, Light mode */
			iBKMode = 1; /* Light Mode */
			// Light mode is the default. Constants.iBKModeG holds the same value for code outside
			// this class.
			Constants.iBKModeG = 1;
			try
			{
				NSAppearance bestMatch = NSAppearanceCustomization_Extensions.GetEffectiveAppearance (this.View);
				// Only the exact dark and light Aqua names change the mode; any other appearance
				// name keeps the light default set above.
				if (bestMatch.Name == NSAppearance.NameDarkAqua) /* Dark mode */
				{
					iBKMode = 2;
					Constants.iBKModeG = 2;
				}
				if (bestMatch.Name == NSAppearance.NameAqua) /* Light mode */
				{
					iBKMode = 1;
					Constants.iBKModeG = 1;
				}
			}
			catch (System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message +" in VC.AFN0101");
			}
			try
			{
				// Only dark mode changes colors here; light mode keeps the storyboard colors.
				// Header labels turn black on the dark gray box, while the mail body, calendar and
				// contact fields get white text and the body a black background.
				if (iBKMode == 2) /* Dark mode */
				{
					Box1.FillColor = NSColor.DarkGray;
					Tab1From.TextColor = NSColor.Black;
					Tab1Cc.TextColor = NSColor.Black;
					Tab1Bcc.TextColor = NSColor.Black;
					Tab1Sub.TextColor = NSColor.Black;
					Tab1Att.TextColor = NSColor.Black;
					Tab1Date.TextColor = NSColor.Black;
					Tab1To.TextColor = NSColor.Black;
					CalStartTime2.TextColor = NSColor.White;
					CalEndTime2.TextColor = NSColor.White;
					CalLoc2.TextColor = NSColor.White;

					CalStartTime.TextColor = NSColor.White;
					CalEndTime1.TextColor = NSColor.White;
					CalLoc1.TextColor = NSColor.White;
					Tab1FromLabel.TextColor = NSColor.Black;
					Tab1CcLabel.TextColor = NSColor.Black;
					Tab1BccLabel.TextColor = NSColor.Black;
					Tab1SubLabel.TextColor = NSColor.Black;
					Tab1AttLabel.TextColor = NSColor.Black;
					Tab1DateLabel.TextColor = NSColor.Black;
					Tab1ToLabel.TextColor = NSColor.Black;
					Tab1Body.FillColor = NSColor.Black;
					MailBodyTextView.BackgroundColor = NSColor.Black;
					MailBodyTextView.DrawsBackground = true;
					MailBodyTextView.TextColor = NSColor.White;

					ConName1.TextColor = NSColor.White; ConName2.TextColor = NSColor.White;
					ConEmail1.TextColor = NSColor.White; ConEmail2.TextColor = NSColor.White;
					ConWAdd1.TextColor = NSColor.White; ConWAdd2.TextColor = NSColor.White;
					ConHAdd1.TextColor = NSColor.White; ConHAdd2.TextColor = NSColor.White;
					ConBAdd1.TextColor = NSColor.White; ConBAdd2.TextColor = NSColor.White;
					ConBFax1.TextColor = NSColor.White; ConBFax2.TextColor = NSColor.White;
					ConJobT1.TextColor = NSColor.White; ConJobT2.TextColor = NSColor.White;
					ConCom1.TextColor = NSColor.White; ConCom2.TextColor = NSColor.White;
					ConBPh1.TextColor = NSColor.White; ConBPh2.TextColor = NSColor.White;
					ConHPh1.TextColor = NSColor.White; ConHPh2.TextColor = NSColor.White;
					ConMPh1.TextColor = NSColor.White; ConMPh2.TextColor = NSColor.White;
				}
			}
			catch (System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message +" in VC.AFN0102");
			}
			/* For Dark Mode End */

			try
			{
				tableDataSourceObj = new TableDataSource();

				// Starting at 0 lets the first AddFolder call proceed.
				AddFolderFlag = 0;

			}
			catch(System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message +" in VC.AFN01");
			}
		}
		#endregion

		#region Override Methods
		/// <summary>
		/// Registers for two notifications, builds the root node and tree data source, resets the
		/// state flags, disables the contact and calendar controls and stores the Desktop path.
		/// Each step has its own try, so a failure is logged and later steps still run; the base
		/// call comes last.
		/// </summary>
		public override void ViewDidLoad()
		{
			try
			{
				// Posting a notification named "From SaveDlg" to the default center calls
				// FromSaveDlg on this controller; the next block does the same for the "Prep" name
				// and its handler.
				NSNotificationCenter.DefaultCenter.AddObserver((NSString)"From SaveDlg", FromSaveDlg);
			}
			catch (System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message +" in VC.VDL01");
			}
			try
			{
				NSNotificationCenter.DefaultCenter.AddObserver((NSString)"From SaveDlg Prep", FromSaveDlgPrep);
			}
			catch (System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message +" in VC.VDL0202");
			}
			try
			{
				// The root node must exist before the tree data source reads it, so the data source
				// is built here, after the root, and not in AwakeFromNib, which runs first.
				nodeTree = new Node ("Desktop", "DesktopRoot", "", 0, 1, 0);
				treeDataSourceObj = new TreeDataSource(nodeTree);
				TreeOutlineView.DataSource = treeDataSourceObj;
				TreeOutlineView.Delegate = new TreeDelegate(treeDataSourceObj);
			}
			catch (System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message +" in VC.VDL03");
			}
			try
			{
				// If building the root threw above, nodeTree is null here, so this block throws
				// into its own catch and the later flag resets in it do not run.
				nodeTree.Parent = null;
				nodeTree.State = NodeState.Unchecked;

				iTableThreadFlag = 0;

				stopFlag = 0;
				deleteFlag = 0;
				curSelectedRowName = "";
				// The stop button starts disabled; AddFiles and AddFolder enable it while work
				// runs.
				StopButton.Enabled = false;
			}
			catch (System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message +" in VC.VDL04");
			}
			try
			{
				/* Disable all the controls for Contact and Calendar */
				DisableConUI();
				DisableCalUI();
			}
			catch (System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message +" in VC.VDL05");
			}
			/* Added on 8th Sep 2020 */
			try
			{
				strTempFolder = Environment.GetFolderPath (Environment.SpecialFolder.Desktop);
				// Caches the character count of the Desktop path alongside the path itself.
				strTempFolderLen = strTempFolder.Length;
			}
			catch (System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message +" in VC.VDL01");
			}
			/* End */
			base.ViewDidLoad ();
		}

		/// <summary>
		/// If the window's close button reports the On state, the whole process is killed here.
		/// Otherwise downFlag is set, so the next ViewWillAppear returns early.
		/// </summary>
		public override void ViewWillDisappear ()
		{
			/* Kill the whole process when the window is being closed */
			if (View.Window.StandardWindowButton(NSWindowButton.CloseButton).State == NSCellStateValue.On)
            {
				Process.GetCurrentProcess().Kill();
			}
			downFlag = true;

		}

		/// <summary>
		/// Reads the product type from the config file to pick the window title, selects the first
		/// tab, makes sure a folder on the Desktop exists and builds a new Tab22 data source on
		/// each appearance.
		/// </summary>
		public override void ViewWillAppear()
		{
			base.ViewWillAppear();

			try
			{

                #region Prepare Base Path For All Configurations
                try
				{
					// The return leaves the whole method, not just this block. After a disappear,
					// the title, tab selection, Desktop folder and Tab22 data source steps are all
					// skipped once.
					if (downFlag == true)
					{
						downFlag = false;
						return;
					}
					strConfigBasePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
					CONFIGFILEPATH = strConfigBasePath + "/" + Constants.PRODUCTNAMEDIR + "";
					strProductType = ReadEntryFromConfigFile(Constants.CONFIGFILE, "PType:");
					// Product type "2" from the "PType:" entry gives the standard title; any other
					// returned value gives the demo title.
					if (strProductType == "2")
					{
						SetWindowTitle(Constants.STANDARD_PRODUCTNAME);
					}
					else
					{
						SetWindowTitle(Constants.PRODUCTNAMEDEMO);
					}
				}
				catch (Exception e) { string message = string.Format("{0} exception caught", e); Log.WriteErrorLog(" " + message + " in VC.VWA01"); }

				#endregion

				#region Prepare Tab And Select First One For Displaying UI
				try
				{
					NSTabViewItem Item = TabView.Item(0);
					TabView.Select(Item);
				}
				catch (Exception e) { string message = string.Format("{0} exception caught", e); Log.WriteErrorLog(" " + message + " in VC.VWA02"); }
				#endregion

				#region Create Temporary Folder 
				try{
					// Folder under the Desktop made of a fixed subfolder and the product
					// directory; CreateDirectory also creates any missing parent folders.
					string logFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    logFolderPath += "/TalsaTix/" + Constants.PRODUCTNAMEDIR;
                    if (!Directory.Exists(logFolderPath))
                    {
                        Directory.CreateDirectory(logFolderPath);
                    }
                }
                catch (Exception e) { string message = string.Format("{0} exception caught", e); Log.WriteErrorLog(" " + message + " in VC.VWA03"); }
				/* End */
				#endregion

				#region Prepare Tab22 Data source Object		
				Tab22DataSourceObj = new Tab22TableDataSource();
				#endregion
			}
			catch (System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message +" in VC.VWA01");
			}
		}

		/// <summary>
		/// Passes the represented object straight through to the base controller; setting it does
		/// no view update.
		/// </summary>
		public override NSObject RepresentedObject {
			get {
				return base.RepresentedObject;
			}
			set {
				base.RepresentedObject = value;
				// Update the view, if already loaded.
			}
		}

		/// <summary>
		/// Reloads the outline view and expands the root and the nodes one level below it, without
		/// expanding deeper levels. It touches AppKit views, so background code calls it through
		/// BeginInvokeOnMainThread.
		/// </summary>
		public void RefreshTree()
		{ 
			try
			{
                TreeOutlineView.ReloadData();
                TreeOutlineView.ExpandItem(nodeTree, false);
                /* Expand the nodes directly below the root */
                if (nodeTree.HasChildren)
                {
                    foreach (Node item in nodeTree.children)
                    {
                        TreeOutlineView.ExpandItem(item, false);
                    }
                }
			}
			catch(Exception e )
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message + " in VC.RT01");
			}
		}
        /// <summary>
        /// DoWork handler started by AddFiles with the file node as its argument. It unpacks that
        /// node's OLM file, then either finishes early when a stop was asked, or works out the root
        /// label and fills the tree through the wrapper, which also does the end-of-worker
        /// bookkeeping.
        /// </summary>
        public void AddFilesThread(object sender, DoWorkEventArgs arg)
        {
            Node node = (Node)arg.Argument;
            string strPath = "";
            try
            {
                strPath = OLMFolderExtractionWithContents(node.root);
            }
            catch (Exception e) { string message = string.Format("{0} exception caught", e); Log.WriteErrorLog(" " + message + " in VC.AFT01"); }

            // Stop path: does the same bookkeeping as the wrapper but skips filling. Once all
            // workers are queued, the one that brings the count to zero hides the progress bar,
            // footer status and stop button.
            if (stopFlag == 1)
            {
                BeginInvokeOnMainThread(delegate ()
                {
                    RefreshTree();
                });
                System.Threading.Interlocked.Decrement(ref AddFileThreadCount);
                if (AddFileThreadFlag == 1)
                {
                    stopFlag = 0;
                    if (AddFileThreadCount == 0)
                    {
                        BeginInvokeOnMainThread(delegate ()
                        {
                            HideProgressBar();
                        });
                        BeginInvokeOnMainThread(delegate ()
                        {
                            ResetFooterStatus();
                        });
                        BeginInvokeOnMainThread(delegate ()
                        {
                            DisableStopButton();
                        });

                    }
                }
                return;
            }

            string strRoot = "";
			try
			{
				// strRoot is the last path segment only when another slash comes before it. For
				// "/Users/a/mail.olm" it is "mail.olm"; for "/mail.olm" the part before the last
				// slash is empty, so strRoot stays "".
				string strFName = node.root;
				int iRes = strFName.LastIndexOf("/");
				if (iRes != -1)
				{
					if (strFName.Substring(0, iRes).LastIndexOf("/") != -1)
					{
						strRoot = strFName.Substring(iRes + 1);
					}
				}
			}
			catch (System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message + " in VC.AFT0101");
			}
			try
			{
				FillTreeFromOLMFileWrapper(strPath, node, strRoot);
			}
			catch (System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message + " in VC.AFT01");
			}
            
		}
		/// <summary>
		/// Fills the tree below the file node from the unpacked folder, queues a refresh, then
		/// counts this worker as finished. A fill error is logged and the bookkeeping still runs.
		/// </summary>
		public void FillTreeFromOLMFileWrapper(string strPath, Node node, string strRoot)
		{
			try
			{
				FillTreeFromOLMFile(strPath, node, strRoot);
			}
			catch (System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message + " in VC.FTFOFW01");
			}
			BeginInvokeOnMainThread(delegate ()
			{
				RefreshTree();
			});
			// The counter is changed from background threads, so it is lowered atomically and no
			// decrement is lost when workers finish at the same moment.
			System.Threading.Interlocked.Decrement(ref AddFileThreadCount);
			// Until AddFiles sets AddFileThreadFlag to 1, a finishing worker only decrements. Once
			// it is 1, a worker clears stopFlag and, if the count has reached zero, queues hiding
			// the progress UI. With three files, the third to finish sees a count of 0 and hides
			// it.
			if (AddFileThreadFlag == 1)
			{
				stopFlag = 0;
				if (AddFileThreadCount == 0)
				{
					BeginInvokeOnMainThread(delegate ()
					{
						HideProgressBar();
					});
					BeginInvokeOnMainThread(delegate ()
					{
						ResetFooterStatus();
					});
					BeginInvokeOnMainThread(delegate ()
					{
						DisableStopButton();
					});
				}
			}
		}
        /// <summary>
        /// Action for adding OLM files: lets the user pick one or more, adds a node per file under
        /// the root and starts one BackgroundWorker per file to unpack and fill it. The progress
        /// bar and stop button stay up until the last worker ends.
        /// </summary>
        public void AddFiles(NSObject sender)
        {
            try
            {
                // A non-zero counter means workers from an earlier run are still going, so a new
                // run is refused with an alert.
                if (AddFileThreadCount != 0)
                {
                    new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        InformativeText = "Previous Add File operation is still in progress. Please try after some time.",
                        MessageText = "In Progress"
                    }.RunModal();
                    return;
                }
                AddFileThreadCount = 0;

                NSOpenPanel dlg = NSOpenPanel.OpenPanel;
                nint result = 0;
                try
                {
                    dlg.CanChooseFiles = true;
                    dlg.AllowsMultipleSelection = true;
                    dlg.CanChooseDirectories = false;
                    dlg.AllowedFileTypes = new string[] { "olm" };
                    result = dlg.RunModal();
                }
                catch (System.Exception e)
                {
                    string message = string.Format("{0} exception caught", e);
                    Log.WriteErrorLog(" " + message + " in VC.AF01");
                    new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        InformativeText = "Error in adding file(s). Please try again.",
                        MessageText = "Error"
                    }.RunModal();
                    return;
                }
                try
                {
                    NSTabViewItem Item = TabView.Item(0);
                    TabView.Select(Item);
                }
                catch (Exception e) { string message = string.Format("{0} exception caught", e); Log.WriteErrorLog(" " + message + " in VC.AF0101"); }
                // RunModal returns 1 when the user confirms. 0 means cancel and ends the method
                // with no message; any other value shows an error alert.
                if (result == 1)
                {
                    NSUrl[] nSUrls = dlg.Urls;
                    if (nSUrls.Length == 0)
                    {
                        Log.WriteErrorLog("dlg.Urls size is 0 in VC.AF02");
                        new NSAlert()
                        {
                            AlertStyle = NSAlertStyle.Warning,
                            Icon = NSImage.ImageNamed(NSImageName.Caution),
                            InformativeText = "Error in adding file(s). Please try again.",
                            MessageText = "Error"
                        }.RunModal();
                        return;
                    }

                    FooterLabelText.StringValue = "Loading...";
                    ShowProgressBar();
                    EnableStopButton();
                    AddFileThreadFlag = 0;

                    foreach (NSUrl item in nSUrls)
                    {
                        if (stopFlag == 1)
                        {
                            break;
                        }
                        string fileName = item.Path;
                        // A file already added stops the loop at that point, and the alert is
                        // shown only when a single file was picked. Files earlier in the selection
                        // stay added, and their workers keep running.
                        if (FindFileInInputList(fileName))
                        {
                            if (nSUrls.Length == 1)
                            {
                                new NSAlert()
                                {
                                    AlertStyle = NSAlertStyle.Warning,
                                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                                    InformativeText = "Selected file(s) already exists. Please select some other file(s).",
                                    MessageText = "Already Exists"
                                }.RunModal();
                            }
                            FooterLabelText.StringValue = " ";
                            HideProgressBar();
                            DisableStopButton();
                            return;
                        }
                        // The count goes up before the worker starts, so a worker that ends at
                        // once cannot bring it to zero while later files are still being queued.
                        System.Threading.Interlocked.Increment(ref AddFileThreadCount);
                        inputOLMFilesList.Add(fileName);
                        // File node of type 2, named and rooted by its full path and attached
                        // directly to the root.
                        Node obj = new Node(fileName, fileName, "", 2, 1, 0);
                        if (obj == null)
                        {
                            Log.WriteErrorLog("obj is Null in VC.AFT02");
                            System.Threading.Interlocked.Decrement(ref AddFileThreadCount);
                            return;
                        }
                        obj.State = NodeState.Unchecked;
                        obj.Parent = nodeTree;
                        obj.root = fileName;
                        nodeTree.NodeList.Add(obj);

                        RefreshTree();
                        BackgroundWorker worker2 = new BackgroundWorker();
                        worker2.DoWork += new DoWorkEventHandler(AddFilesThread);
                        // The node is passed as the worker argument; AddFilesThread reads its root
                        // path back from it.
                        worker2.RunWorkerAsync(obj);
                    }
                    // Setting this after the loop tells finishing workers that no more will be
                    // queued and they may hide the progress UI when the count reaches zero. When
                    // every worker finished before this, none of them hid it, so it is hidden here.
                    AddFileThreadFlag = 1;
                    if (AddFileThreadCount == 0)
                    {
                        HideProgressBar();
                        ResetFooterStatus();
                        DisableStopButton();
                    }
                }
                else if (result != 0)
                {
                    Log.WriteErrorLog("result = 0 in VC.AF04");
                    new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        InformativeText = "Error in adding file(s). Please try again.",
                        MessageText = "Error"
                    }.RunModal();
                    FooterLabelText.StringValue = " ";
                }
            }
            catch (System.Exception e)
            {
                string message = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + message + " in VC.AF05");
                FooterLabelText.StringValue = " ";
            }
        }

        /// <summary>
        /// Unpacks an OLM file into a folder named after the file under a fixed subfolder of the
        /// system temp path. It returns that folder, or "" when an error happens before the folder
        /// is set. Files at the top of that folder are deleted first and subfolders are kept.
        /// Entries are enumerated with ZipInputStream while their contents are read through
        /// ZipFile.
        /// </summary>
        public string OLMFolderExtraction(string strFilePath)
		{
			string strTemp = "";
            try
            {
                string strOLMFileNameOnly = Path.GetFileName(strFilePath);

                using ZipFile zipf = new ZipFile(strFilePath);
                using ZipInputStream s = new ZipInputStream(File.OpenRead(strFilePath));
                // The first entry is read before the folder is prepared. If the archive cannot be
                // opened, the outer catch returns "" and nothing is written.
                ZipEntry theEntry = s.GetNextEntry();
                #region Delete Files if already present
                string strTemp1 = Path.GetTempPath();
                // Adds a slash only when the temp path lacks a trailing one. "/tmp" becomes
                // "/tmp/", while "/tmp/" is left as it is.
                if (strTemp1.Substring(strTemp1.Length - 1, 1) != "/")
                {
                    strTemp1 += "/";
                }
                strTemp1 += "TalsaTix/";
                strTemp1 += strOLMFileNameOnly;

                try
                {
                    if (!Directory.Exists(strTemp1))
                    {
                        Directory.CreateDirectory(strTemp1);
                    }

                    foreach (string file in Directory.EnumerateFiles(strTemp1, "*.*", SearchOption.TopDirectoryOnly))
                    {
                        File.Delete(file);
                    }

                }
                catch (System.Exception e)
                {
                    string message = string.Format("{0} exception caught", e);
                    Log.WriteErrorLog(" " + message + " in VC.OFE01");
                }
                #endregion

                strTemp = strTemp1;

                while (theEntry != null)
                {
                    // Target paths are rebuilt from the root for each entry, because strTemp1 was
                    // extended by the previous file entry.
                    strTemp1 = strTemp;

                    string directoryName = strTemp;

                    string fileName = theEntry.Name;

                    // Attachment directories are not created here, and their directory entries are
                    // skipped; files inside them go through the file branch below.
                    if (theEntry.IsDirectory && fileName.IndexOf("com.microsoft.__Attachments", 0, StringComparison.CurrentCultureIgnoreCase) == -1)
                    {
                        // Directory entry names end with a slash, so the built path does too;
                        // CreateDirectory accepts that.
                        directoryName += "/";
                        directoryName += fileName;

                        try
                        {
                            // Entry names come from the archive, so each target is checked to stay
                            // inside the extraction folder. A name such as "../x" resolves outside
                            // it and is logged and skipped.
                            if (IsPathInsideFolder(strTemp, directoryName))
                            {
                                Directory.CreateDirectory(directoryName);
                            }
                            else
                            {
                                Log.WriteErrorLog(" Entry outside extraction folder skipped in VC.OLMFolderExtraction1");
                            }
                        }
                        catch (System.Exception e)
                        {
                            string message = string.Format("{0} exception caught", e);
                            Log.WriteErrorLog(" " + message + " in VC.OLMFolderExtraction1");
                        }
                    }
                    else if (!theEntry.IsDirectory)
                    {
                        strTemp1 += "/";
                        strTemp1 += theEntry.Name;

                        // A file whose folder was not created, such as one in an attachment
                        // directory, fails alone and the remaining entries are still extracted.
                        try
                        {
                            if (IsPathInsideFolder(strTemp, strTemp1))
                            {
                                // Creates or overwrites the target file and copies the entry's
                                // bytes into it.
                                using (Stream inStream = zipf.GetInputStream(theEntry))
                                {
                                    using (FileStream outStream = File.Create(strTemp1))
                                    {
                                        inStream.CopyTo(outStream);
                                        outStream.Close();
                                    }
                                }
                            }
                            else
                            {
                                Log.WriteErrorLog(" Entry outside extraction folder skipped in VC.OLMFolderExtraction1");
                            }
                        }
                        catch (System.Exception e)
                        {
                            string message = string.Format("{0} exception caught", e);
                            Log.WriteErrorLog(" " + message + " in VC.OLMFolderExtraction1");
                        }
                    }
                    theEntry = s.GetNextEntry();
                }
                // Returns the root folder even when some entries failed, as those errors are only
                // logged.
                return strTemp;
            }
            catch(System.Exception e)
            {
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message + " in VC.OLMFolderExtraction2");
				return strTemp;
            }
		}

        /// <summary>
        /// Unpacks an OLM file like OLMFolderExtraction, but into a separate fixed temp subfolder.
        /// It first deletes any earlier copy of that folder with all its subfolders, and it checks
        /// stopFlag before each entry. Every directory entry is created, attachment folders
        /// included. Returns the root folder, also when stopped early.
        /// </summary>
        public string OLMFolderExtractionWithContents(string strFilePath)
        {
	        string strTemp = "";
			try
			{
				#region Delete Folder if already present
				string strOLMFileNameOnly = Path.GetFileName(strFilePath);

				using ZipFile zipf = new ZipFile(strFilePath);
				using ZipInputStream s = new ZipInputStream(File.OpenRead(strFilePath));
				ZipEntry theEntry = s.GetNextEntry();
				string strTemp1 = Path.GetTempPath();
				if (strTemp1.Substring(strTemp1.Length - 1, 1) != "/")
				{
					strTemp1 += "/";
				}
				strTemp1 += "TalsaTix/OLMViewer/";
				strTemp1 += strOLMFileNameOnly;

				/* Code change start 0n 8th April 2021 */
				if (Directory.Exists(strTemp1))
				{
					// The recursive delete clears files and folders left from an earlier load of a
					// file with the same name. Because the tree is built from this folder, stale
					// subfolders would otherwise appear in it.
					Directory.Delete(strTemp1, true);
				}


				Directory.CreateDirectory(strTemp1);

				strTemp = strTemp1;

				while (theEntry != null)
				{
					// A stop leaves the loop with the archive only partly unpacked. The caller
					// then takes its stop path and does not fill the tree.
					if (stopFlag == 1)
					{
						break;
					}
					strTemp1 = strTemp;
					string directoryName = strTemp;
					string fileName = theEntry.Name;

					// Directory creation is outside the per-entry try. An error there goes to the
					// outer catch, which ends the extraction and returns the root.
					if (theEntry.IsDirectory)
					{
						directoryName += "/";
						directoryName += fileName;
						if (IsPathInsideFolder(strTemp, directoryName))
						{
							Directory.CreateDirectory(directoryName);
						}
						else
						{
							Log.WriteErrorLog(" Entry outside extraction folder skipped in VC.OLMFolderExtraction3");
						}
					}
					else
					{
						try
						{
							strTemp1 += "/";
							strTemp1 += theEntry.Name;

							if (IsPathInsideFolder(strTemp, strTemp1))
							{
								// Entries are copied byte for byte, so binary attachments such as
								// images and documents come out unchanged.
								using (Stream inStream = zipf.GetInputStream(theEntry))
								{
									using (FileStream outStream = File.Create(strTemp1))
									{
										inStream.CopyTo(outStream);
										outStream.Close();
									}
								}
							}
							else
							{
								Log.WriteErrorLog(" Entry outside extraction folder skipped in VC.OLMFolderExtraction3");
							}
						}
						catch (System.Exception e)
						{
							string message = string.Format("{0} exception caught", e);
							Log.WriteErrorLog(" " + message + " in VC.OLMFolderExtraction3");
						}

					}
					theEntry = s.GetNextEntry();
				}
				/* Code change end 0n 8th April 2021 */
				#endregion
				return strTemp;

			}
			catch (System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message + " in VC.OLMFolderExtraction2");
				return strTemp;
			}
        }

		/// <summary>
		/// Resolves both paths with GetFullPath, which folds "." and ".." segments, and drops
		/// trailing slashes. It then accepts the path if it equals the base or starts with the base
		/// plus "/". The added slash keeps "/t/a.olm2/x" from matching base "/t/a.olm". The
		/// comparison is ordinal, so case must match.
		/// </summary>
		private static bool IsPathInsideFolder(string baseFolder, string path)
		{
			string fullBase = Path.GetFullPath(baseFolder).TrimEnd('/');
			string fullPath = Path.GetFullPath(path).TrimEnd('/');
			return fullPath == fullBase || fullPath.StartsWith(fullBase + "/", StringComparison.Ordinal);
		}

		/// <summary>
		/// Walks the unpacked folder depth first, adding one node per subfolder below parentNode
		/// and recursing into it. Folders whose path contains the attachment marker are skipped
		/// along with everything under them. The node's path string grows one segment per level
		/// from root, such as "mail.olm/Accounts/Inbox". An empty folder list or a stop ends the
		/// current level.
		/// </summary>
		public void FillTreeFromOLMFile(string dir, Node parentNode, string root)
		{
			try
			{
				string[] directories = Directory.GetDirectories(dir);
				if (directories.Length == 0)
				{
					return;
				}
				foreach (var d in directories)
				{
					if (stopFlag == 1)
					{
						break;
					}
					if (d.LastIndexOf("com.microsoft.__Attachments") == -1)
					{
						DirectoryInfo di = new DirectoryInfo(d);
						string strTemp = root + "/" + di.Name;
						#region //Code Start For Finding Count Only
						IEnumerable<string> files;
						// Only .xml files directly in the folder are counted, not those in
						// subfolders. With 12 such files the label reads "Inbox (12 )".
						files = Directory.EnumerateFiles(d, "*.xml");
						int count = 0;
						foreach (string f in files)
						{
							count++;
						}
						// Folder node of type 3; its last argument is the count of added files at
						// the moment the node is made.
						Node n = new Node(di.Name + " (" + count.ToString() + " )", d, strTemp, 3, 1, inputOLMFilesList.Count);
						#endregion
						if (n == null)
						{
							new NSAlert()
							{
								AlertStyle = NSAlertStyle.Critical,
								Icon = NSImage.ImageNamed(NSImageName.Caution),
								MessageText = "Memory allocation error during Tree creation."
							}.RunModal();
							Log.WriteErrorLog(" Memory allocation error in VC.getDir1 func");
							return;
						}
						n.State = NodeState.Unchecked;
						n.Parent = parentNode;
						// The node list is changed on the main thread, where the outline view reads
						// it, and the refresh is queued there.
						InvokeOnMainThread(delegate { parentNode.children.Add(n); });
						BeginInvokeOnMainThread(delegate
						{
							RefreshTree();
						});
						// InvokeOnMainThread waits until the add has run, so the child is in its
						// parent's list before recursion adds its own children.
						FillTreeFromOLMFile(d, n, strTemp);
					}
				}
			}
			catch (System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message + " in VC.getDir1 func");
			}
		}

		/// <summary>
		/// Checks the whole list for an exact, case-sensitive match of the path. It returns true on
		/// any match, and false on an empty list or an error.
		/// </summary>
		public bool FindFileInInputList(string fileName)
		{
			bool ret;
			try
			{
				ret = false;
				if (inputOLMFilesList.Count == 0)
				{
					ret = false;
				}
				inputOLMFilesList.ForEach(delegate (string item)
				{
					if (fileName == item)
					{
						ret = true;
					}
				});
				return ret;
			}
			catch (System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message + " in VC.FFIIL01");
				return false;
			}
		}

		/// <summary>
		/// Removes the first entry equal to the path and returns true, or returns false when none
		/// matches. Duplicate entries after the first stay in the list.
		/// </summary>
		public bool RemoveItemFromInputList(string fileName)
		{
			bool findFlag;
			try
			{
				bool ret;
				ret = false;
				findFlag = false;
				if (inputOLMFilesList.Count == 0)
				{
					ret = false;
				}
				inputOLMFilesList.ForEach(delegate (string item)
				{
					if (fileName == item)
					{
						findFlag = true;
					}
				});

				if (findFlag == true)
				{
					inputOLMFilesList.Remove(fileName);
					ret = true;

				}
				else
				{
					ret = false;
				}
				return ret;
			}
			catch (System.Exception e)
			{
				string message = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + message + " in VC.FFIIL01");
				return false;
			}
		}
        #endregion
        #region ACTIONS
        /// <summary>
        /// Action for adding folders: shows an open panel for one or more folders, stores the URLs
        /// in nSArrays and starts FillDataForTree on a BackgroundWorker. AddFolderFlag blocks a
        /// second run. Each early exit and cancel here resets it to 0; on the path that starts the
        /// worker, it is left at 1.
        /// </summary>
        public void AddFolder(NSObject sender)
        {
            try
            {
                if (AddFolderFlag == 1)
                {
                    return;
                }
                AddFolderFlag = 1;
                NSOpenPanel dlg = NSOpenPanel.OpenPanel;
                nint result = 0;
                try
                {
                    dlg.CanChooseFiles = false;
                    dlg.AllowsMultipleSelection = true;
                    dlg.CanChooseDirectories = true;
                    dlg.AllowedFileTypes = new string[] { "olm" };
                    result = dlg.RunModal();
                }
                catch (System.Exception e)
                {
                    string message = string.Format("{0} exception caught", e);
                    Log.WriteErrorLog(" " + message + " in VC.AFOL01");
                    new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        InformativeText = "Error in adding folder(s). Please try again.",
                        MessageText = "Error"
                    }.RunModal();
                    AddFolderFlag = 0;
                    return;
                }
                if (result == 1)
                {
                    // The progress UI is shown before the empty-selection check, so that path
                    // hides it again below.
                    ShowProgressBar();
                    EnableStopButton();
                    FooterLabelText.StringValue = "Loading...";
                    // The URLs are kept in the field for the worker, which is started with no
                    // argument.
                    nSArrays = dlg.Urls;
                    if (nSArrays.Length == 0)
                    {
                        Log.WriteErrorLog("dlg.Urls size is 0 in VC.AFOL02");
                        new NSAlert()
                        {
                            AlertStyle = NSAlertStyle.Warning,
                            Icon = NSImage.ImageNamed(NSImageName.Caution),
                            InformativeText = "Error in adding folder(s). Please try again.",
                            MessageText = "Error"
                        }.RunModal();
                        AddFolderFlag = 0;
                        HideProgressBar(); DisableStopButton();
                        FooterLabelText.StringValue = " ";
                        return;
                    }
                    BackgroundWorker worker2 = new BackgroundWorker();
                    worker2.DoWork += new DoWorkEventHandler(FillDataForTree);
                    worker2.RunWorkerAsync();
                }
                else if (result != 0)
                {
                    Log.WriteErrorLog("result = 0 in VC.AFOL04");
                    new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        InformativeText = "Error in adding file(s). Please try again.",
                        MessageText = "Error"
                    }.RunModal();
                    AddFolderFlag = 0;
                }
                else
                {
                    AddFolderFlag = 0;
                }
            }
            catch (System.Exception e)
            {
                string message = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + message + " in VC.AFOL05");
                AddFolderFlag = 0;
            }
        }

        /// <summary>
        /// Shows a modal "already exists" alert for folders; as an AppKit call, it has to run on
        /// the main thread.
        /// </summary>
        public void AddFolderAlert()
        {
            try
            {
                new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    InformativeText = "Selected folder(s) already exists. Please select some other folder(s).",
                    MessageText = "Already Exists"
                }.RunModal();
            }
            catch (System.Exception e) { string message = string.Format("{0} exception caught", e); Log.WriteErrorLog(" " + message + " in VC.AFOLA01"); }
        }
        #endregion
    }
}
