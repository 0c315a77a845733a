using Foundation;
using ObjCRuntime;
using UniformTypeIdentifiers;

namespace MsgViewer
{
	partial class ViewController
	{
		
		void ReleaseDesignerOutlets ()
		{
			if (CalEndTime1 != null) {
				CalEndTime1.Dispose ();
				CalEndTime1 = null;
			}

			if (CalEndTime2 != null) {
				CalEndTime2.Dispose ();
				CalEndTime2 = null;
			}

			if (CalLoc1 != null) {
				CalLoc1.Dispose ();
				CalLoc1 = null;
			}

			if (CalLoc2 != null) {
				CalLoc2.Dispose ();
				CalLoc2 = null;
			}

			if (CalStartTime != null) {
				CalStartTime.Dispose ();
				CalStartTime = null;
			}

			if (CalStartTime2 != null) {
				CalStartTime2.Dispose ();
				CalStartTime2 = null;
			}

			if (Col1 != null) {
				Col1.Dispose ();
				Col1 = null;
			}

			if (Col2 != null) {
				Col2.Dispose ();
				Col2 = null;
			}

			if (Col3 != null) {
				Col3.Dispose ();
				Col3 = null;
			}

			if (Col4 != null) {
				Col4.Dispose ();
				Col4 = null;
			}

			if (Col5 != null) {
				Col5.Dispose ();
				Col5 = null;
			}

			if (Col6 != null) {
				Col6.Dispose ();
				Col6 = null;
			}

			if (ConBAdd1 != null) {
				ConBAdd1.Dispose ();
				ConBAdd1 = null;
			}

			if (ConBAdd2 != null) {
				ConBAdd2.Dispose ();
				ConBAdd2 = null;
			}

			if (ConBFax1 != null) {
				ConBFax1.Dispose ();
				ConBFax1 = null;
			}

			if (ConBFax2 != null) {
				ConBFax2.Dispose ();
				ConBFax2 = null;
			}

			if (ConBPh1 != null) {
				ConBPh1.Dispose ();
				ConBPh1 = null;
			}

			if (ConBPh2 != null) {
				ConBPh2.Dispose ();
				ConBPh2 = null;
			}

			if (ConCom1 != null) {
				ConCom1.Dispose ();
				ConCom1 = null;
			}

			if (ConCom2 != null) {
				ConCom2.Dispose ();
				ConCom2 = null;
			}

			if (ConEmail1 != null) {
				ConEmail1.Dispose ();
				ConEmail1 = null;
			}

			if (ConEmail2 != null) {
				ConEmail2.Dispose ();
				ConEmail2 = null;
			}

			if (ConHAdd1 != null) {
				ConHAdd1.Dispose ();
				ConHAdd1 = null;
			}

			if (ConHAdd2 != null) {
				ConHAdd2.Dispose ();
				ConHAdd2 = null;
			}

			if (ConHPh1 != null) {
				ConHPh1.Dispose ();
				ConHPh1 = null;
			}

			if (ConHPh2 != null) {
				ConHPh2.Dispose ();
				ConHPh2 = null;
			}

			if (ConJobT1 != null) {
				ConJobT1.Dispose ();
				ConJobT1 = null;
			}

			if (ConJobT2 != null) {
				ConJobT2.Dispose ();
				ConJobT2 = null;
			}

			if (ConMPh1 != null) {
				ConMPh1.Dispose ();
				ConMPh1 = null;
			}

			if (ConMPh2 != null) {
				ConMPh2.Dispose ();
				ConMPh2 = null;
			}

			if (ConName1 != null) {
				ConName1.Dispose ();
				ConName1 = null;
			}

			if (ConName2 != null) {
				ConName2.Dispose ();
				ConName2 = null;
			}

			if (ConWAdd1 != null) {
				ConWAdd1.Dispose ();
				ConWAdd1 = null;
			}

			if (ConWAdd2 != null) {
				ConWAdd2.Dispose ();
				ConWAdd2 = null;
			}

			if (DownPaneTab != null) {
				DownPaneTab.Dispose ();
				DownPaneTab = null;
			}

			if (FooterLabelText != null) {
				FooterLabelText.Dispose ();
				FooterLabelText = null;
			}

			if (LeftPane != null) {
				LeftPane.Dispose ();
				LeftPane = null;
			}

			if (LeftPaneTree != null) {
				LeftPaneTree.Dispose ();
				LeftPaneTree = null;
			}

			if (MailBodyLabel != null) {
				MailBodyLabel.Dispose ();
				MailBodyLabel = null;
			}

			if (MailBodyTextView != null) {
				MailBodyTextView.Dispose ();
				MailBodyTextView = null;
			}

			if (MainBox != null) {
				MainBox.Dispose ();
				MainBox = null;
			}

			if (ProgressBar != null) {
				ProgressBar.Dispose ();
				ProgressBar = null;
			}

			if (ProgressStatusText != null) {
				ProgressStatusText.Dispose ();
				ProgressStatusText = null;
			}

			if (RightPane != null) {
				RightPane.Dispose ();
				RightPane = null;
			}

			if (RPaneTable != null) {
				RPaneTable.Dispose ();
				RPaneTable = null;
			}

			if (SplitView != null) {
				SplitView.Dispose ();
				SplitView = null;
			}

			if (StatusText != null) {
				StatusText.Dispose ();
				StatusText = null;
			}

			if (StopButton != null) {
				StopButton.Dispose ();
				StopButton = null;
			}

			if (Tab1 != null) {
				Tab1.Dispose ();
				Tab1 = null;
			}

			if (Tab11 != null) {
				Tab11.Dispose ();
				Tab11 = null;
			}

			if (Tab1Att != null) {
				Tab1Att.Dispose ();
				Tab1Att = null;
			}

			if (Tab1Bcc != null) {
				Tab1Bcc.Dispose ();
				Tab1Bcc = null;
			}

			if (Tab1Body != null) {
				Tab1Body.Dispose ();
				Tab1Body = null;
			}

			if (Tab1BodyLabel != null) {
				Tab1BodyLabel.Dispose ();
				Tab1BodyLabel = null;
			}

			if (Tab1Cc != null) {
				Tab1Cc.Dispose ();
				Tab1Cc = null;
			}

			if (Tab1Date != null) {
				Tab1Date.Dispose ();
				Tab1Date = null;
			}

			if (Tab1From != null) {
				Tab1From.Dispose ();
				Tab1From = null;
			}

			if (Tab1Sub != null) {
				Tab1Sub.Dispose ();
				Tab1Sub = null;
			}

			if (Tab1To != null) {
				Tab1To.Dispose ();
				Tab1To = null;
			}

			if (Tab2 != null) {
				Tab2.Dispose ();
				Tab2 = null;
			}

			if (Tab22 != null) {
				Tab22.Dispose ();
				Tab22 = null;
			}

			if (Tab22StopButton != null) {
				Tab22StopButton.Dispose ();
				Tab22StopButton = null;
			}

			if (Tab22Table != null) {
				Tab22Table.Dispose ();
				Tab22Table = null;
			}

			if (Tab22TableColumn1 != null) {
				Tab22TableColumn1.Dispose ();
				Tab22TableColumn1 = null;
			}

			if (Tab22TableColumn2 != null) {
				Tab22TableColumn2.Dispose ();
				Tab22TableColumn2 = null;
			}

			if (Tab22TableColumn3 != null) {
				Tab22TableColumn3.Dispose ();
				Tab22TableColumn3 = null;
			}

			if (Tab22TableColumn4 != null) {
				Tab22TableColumn4.Dispose ();
				Tab22TableColumn4 = null;
			}

			if (Tab3 != null) {
				Tab3.Dispose ();
				Tab3 = null;
			}

			if (Tab4 != null) {
				Tab4.Dispose ();
				Tab4 = null;
			}

			if (TabView != null) {
				TabView.Dispose ();
				TabView = null;
			}

			if (TreeColumn1 != null) {
				TreeColumn1.Dispose ();
				TreeColumn1 = null;
			}

			if (TreeOutlineView != null) {
				TreeOutlineView.Dispose ();
				TreeOutlineView = null;
			}

			if (WaitCursor != null) {
				WaitCursor.Dispose ();
				WaitCursor = null;
			}

			if (Box1 != null) {
				Box1.Dispose ();
				Box1 = null;
			}

			if (Tab1FromLabel != null) {
				Tab1FromLabel.Dispose ();
				Tab1FromLabel = null;
			}

			if (Tab1ToLabel != null) {
				Tab1ToLabel.Dispose ();
				Tab1ToLabel = null;
			}

			if (Tab1CcLabel != null) {
				Tab1CcLabel.Dispose ();
				Tab1CcLabel = null;
			}

			if (Tab1BccLabel != null) {
				Tab1BccLabel.Dispose ();
				Tab1BccLabel = null;
			}

			if (Tab1SubLabel != null) {
				Tab1SubLabel.Dispose ();
				Tab1SubLabel = null;
			}

			if (Tab1AttLabel != null) {
				Tab1AttLabel.Dispose ();
				Tab1AttLabel = null;
			}

			if (Tab1DateLabel != null) {
				Tab1DateLabel.Dispose ();
				Tab1DateLabel = null;
			}
		}
	}
}
