/*
 * Handles two clicks in the message viewer. A click on a row of the right-pane table shows that
 * item's details, and a click in the folder outline reloads the table for the chosen folder.
 * TableViewClick picks a branch by the row's SeventhColumn: 2 for contacts, 3 for appointments and
 * 1 for mail. Each branch shows or hides the contact and calendar panels, then fills labels, with
 * most fields set inside their own try so that one failing read is logged while the rest still
 * fill. TreeOutlineViewClick shares iTableThreadFlag and stopFlag with the background load
 * DisplayMsgInTable, which it starts on a BackgroundWorker with the folder node's FullName.
 */
using System;
using System.Linq;
using System.Threading;
using System.Globalization;
using System.ComponentModel;
using AppKit;
using ObjCRuntime;
using Foundation;
using Microsoft.Win32;
namespace MsgViewer 
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Bound to the table's click action; it reads ClickedRow rather than the selection, so the
		/// row shown is the one under the click.
		/// </summary>
		[Action ("TableViewClick:")]
		void TableViewClick (NSObject sender)
		{
			try{
				// AppKit gives ClickedRow as -1 when the click lands outside any row, so the
				// method stops before indexing TableList.
				int rowNumber = (int)RPaneTable.ClickedRow;
				if (rowNumber < 0)
					return;

				// Any SeventhColumn value other than 2, 3 or 1 matches no branch, and the click
				// changes nothing on screen.
				if (tableDataSourceObj.TableList [rowNumber].SeventhColumn == 2) {
					//contact item clicked


					EnableConUI ();
					// Both panels are set on every click so that the panel of the previous item
					// kind does not stay visible.
					DisableCalUI ();
					MailBodyLabel.Hidden = true;
					// NinthColumn holds the contact for contact rows, as TenthColumn holds the
					// appointment and EighthColumn the message.
					Aspose.Email.Mapi.MapiContact contactObj = tableDataSourceObj.TableList [rowNumber].NinthColumn;
					{//display Attachment category

						// A blank is written first so that, if reading the attachments throws, the
						// label shows nothing rather than the previous item's list.
						Tab1Att.StringValue = " ";
						string attNames = String.Empty;
						try{
							// Each name comes from LongFileName, else DisplayName, else FileName,
							// and nameless attachments are skipped. For example, "a.txt" and
							// "b.pdf" give "a.txt; b.pdf; ", with a trailing separator.
							foreach (Aspose.Email.Mapi.MapiAttachment att in contactObj.Attachments) {
								string attStr = string.Empty;
								if (att.LongFileName != null)
									attStr = att.LongFileName;
								else if (att.DisplayName != null)
									attStr = att.DisplayName;
								else if (att.FileName != null)
									attStr = att.FileName;
								if (attStr.Length > 0) {
									attNames += attStr;
									attNames += "; ";
								}

							}
							Tab1Att.StringValue = attNames;
							Tab1Att.ToolTip = attNames;
						}catch(Exception e){
							// The whole exception, with its message and stack trace, goes into the
							// log, and the "VC.TVC.." tag marks which block failed.
							string excStr = string.Format ("{0} exception caught", e);
							Log.WriteErrorLog (" " + excStr + " in VC.TVC02");
						}
					}

					// Every contact field is cleared before filling, so any field whose read
					// throws below is left empty instead of keeping the previous contact's value.
					try{

						//clear contact fields
						ConName2.StringValue = "";  ConName2.ToolTip = "";
						ConBPh2.StringValue = "";   ConBPh2.ToolTip = "";
						ConHPh2.StringValue = "";  ConHPh2.ToolTip = "";
						ConMPh2.StringValue = ""; ConMPh2.ToolTip = "";
						ConHAdd2.StringValue = ""; ConHAdd2.ToolTip = "";
						ConBAdd2.StringValue = ""; ConBAdd2.ToolTip = "";
						ConBFax2.StringValue = ""; ConBFax2.ToolTip = "";
						ConCom2.StringValue = ""; ConCom2.ToolTip = "";
						ConEmail2.StringValue = ""; ConEmail2.ToolTip = "";
						ConWAdd2.StringValue = ""; ConWAdd2.ToolTip = "";
						ConJobT2.StringValue = ""; ConJobT2.ToolTip = "";
					}catch(Exception e){
						string excStr = string.Format ("{0} exception caught", e);
						Log.WriteErrorLog (" " + excStr + " in VC.TVC0001");
					}




					// With a null contact, the fields stay as cleared above.
					if (contactObj != null) {
						string nameStr = "";
						try{ 
							// A null DisplayName makes the Length test throw, and the catch then
							// shows a single space. An empty name shows "Contact".
							nameStr = contactObj.NameInfo.DisplayName;
							if (nameStr.Length <= 0) {nameStr = "Contact";}
						}catch(Exception e){
							string excStr = string.Format ("{0} exception caught", e);
							Log.WriteErrorLog (" " + excStr + " in VC.TVC001");
							nameStr = " ";
						}//display contact name	
						try{
							ConName2.StringValue = nameStr; ConName2.ToolTip = nameStr;
						}catch(Exception e){
							string excStr = string.Format ("{0} exception caught", e);
							Log.WriteErrorLog (" " + excStr + " in VC.TVC01");
						}//display contact name
						try{
							// Each field has its own try, so a missing sub-object, such as a null
							// ProfessionalInfo, throws here and leaves only this field empty.
							ConCom2.StringValue = contactObj.ProfessionalInfo.CompanyName; 
							ConCom2.ToolTip = contactObj.ProfessionalInfo.CompanyName;
						}catch(Exception e){
							string excStr = string.Format ("{0} exception caught", e);
							Log.WriteErrorLog (" " + excStr + " in VC.TVC02");
						}
						try{
							// The home page value goes through ToString, so a null value throws
							// and the field stays cleared.
							ConWAdd2.StringValue = contactObj.PersonalInfo.BusinessHomePage.ToString();  
							ConWAdd2.ToolTip = contactObj.PersonalInfo.BusinessHomePage.ToString();
						}catch(Exception e){
							string excStr = string.Format ("{0} exception caught", e);
							Log.WriteErrorLog (" " + excStr + " in VC.TVC03");
						}//web address
						try{
							ConHAdd2.StringValue = contactObj.PhysicalAddresses.HomeAddress.Address.ToString(); ConHAdd2.ToolTip = contactObj.PhysicalAddresses.HomeAddress.Address.ToString();
						}catch(Exception e){
							string excStr = string.Format ("{0} exception caught", e);
							Log.WriteErrorLog (" " + excStr + " in VC.TVC04");
						}	
						try{
							ConBPh2.StringValue = contactObj.Telephones.BusinessTelephoneNumber.ToString(); 
							ConBPh2.ToolTip = contactObj.Telephones.BusinessTelephoneNumber.ToString();
						}catch(Exception e){
							string excStr = string.Format ("{0} exception caught", e);
							Log.WriteErrorLog (" " + excStr + " in VC.TVC05");
						}	
						try{
							ConHPh2.StringValue = contactObj.Telephones.HomeTelephoneNumber.ToString(); ConHPh2.ToolTip = contactObj.Telephones.HomeTelephoneNumber.ToString();
						}catch(Exception e){
							string excStr = string.Format ("{0} exception caught", e);
							Log.WriteErrorLog (" " + excStr + " in VC.TVC06");
						}	
						try{
							ConMPh2.StringValue = contactObj.Telephones.MobileTelephoneNumber.ToString(); ConMPh2.ToolTip = contactObj.Telephones.MobileTelephoneNumber.ToString();
						}catch(Exception e){
							string excStr = string.Format ("{0} exception caught", e);
							Log.WriteErrorLog (" " + excStr + " in VC.TVC07");
						}	
						try{
							ConBAdd2.StringValue = contactObj.PhysicalAddresses.WorkAddress.Address.ToString(); ConBAdd2.ToolTip = contactObj.PhysicalAddresses.WorkAddress.Address.ToString();
						}catch(Exception e){
							string excStr = string.Format ("{0} exception caught", e);
							Log.WriteErrorLog (" " + excStr + " in VC.TVC08");
						}	

						try{
							// Only the first email address slot of the contact is shown.
							ConEmail2.StringValue = contactObj.ElectronicAddresses.Email1.EmailAddress.ToString();
							ConEmail2.ToolTip = contactObj.ElectronicAddresses.Email1.EmailAddress.ToString();
						}catch(Exception e){
							string excStr = string.Format ("{0} exception caught", e);
							Log.WriteErrorLog (" " + excStr + " in VC.TVC09");
						}	
						try{
							ConBFax2.StringValue = contactObj.ElectronicAddresses.BusinessFax.FaxNumber.ToString();
							ConBFax2.ToolTip = contactObj.ElectronicAddresses.BusinessFax.FaxNumber.ToString();
						}catch(Exception e){
							string excStr = string.Format ("{0} exception caught", e);
							Log.WriteErrorLog (" " + excStr + " in VC.TVC10");
						}	
						try{
							ConJobT2.StringValue = contactObj.ProfessionalInfo.Title.ToString();  ConJobT2.ToolTip = contactObj.ProfessionalInfo.Title.ToString();
						}catch(Exception e){
							string excStr = string.Format ("{0} exception caught", e);
							Log.WriteErrorLog (" " + excStr + " in VC.TVC11");
						}	

					}
				} else if (tableDataSourceObj.TableList [rowNumber].SeventhColumn == 3) {
					//appointment item clicked

					MailBodyLabel.Hidden = true;
					EnableCalUI ();
					DisableConUI ();		
					// The appointment is not null-checked. Each read below throws on its own, and
					// its catch writes a blank for that field.
					Aspose.Email.Calendar.Appointment appntObj = tableDataSourceObj.TableList [rowNumber].TenthColumn;
					try{
						// In this branch every catch writes a single space, since these shared tab
						// fields are not cleared beforehand.
						Tab1Sub.StringValue = appntObj.Summary;
						Tab1Sub.ToolTip = appntObj.Summary;
					}catch(Exception e){
						Tab1Sub.StringValue = " "; Tab1Sub.ToolTip = " ";
						string excStr = string.Format ("{0} exception caught", e);
						Log.WriteErrorLog (" " + excStr + " in VC.TVCAPP01");
					}

					try{CalStartTime2.StringValue = appntObj.StartDate.ToString();
						CalStartTime2.ToolTip = appntObj.StartDate.ToString();
					}catch(Exception e){
						CalStartTime2.StringValue = " "; CalStartTime2.ToolTip = " ";
						string excStr = string.Format ("{0} exception caught", e);
						Log.WriteErrorLog (" " + excStr + " in VC.TVCAPP02");
					}
					try{CalEndTime2.StringValue = appntObj.EndDate.ToString();
						CalEndTime2.ToolTip = appntObj.EndDate.ToString();
					}catch(Exception e){
						CalEndTime2.StringValue = " "; CalEndTime2.ToolTip = " ";
						string excStr = string.Format ("{0} exception caught", e);
						Log.WriteErrorLog (" " + excStr + " in VC.TVCAPP03");
					}
					try{CalLoc2.StringValue = appntObj.Location;
						CalLoc2.ToolTip = appntObj.Location;
					}catch(Exception e){
						CalLoc2.StringValue = " "; CalLoc2.ToolTip = " ";
						string excStr = string.Format ("{0} exception caught", e);
						Log.WriteErrorLog (" " + excStr + " in VC.TVCAPP04");
					}
					// The To field shows only the first attendee, and an empty attendee list
					// throws here, which leaves a blank.
					try{Tab1To.StringValue = appntObj.Attendees [0].ToString();  
						Tab1To.ToolTip = appntObj.Attendees [0].ToString();
					}catch(Exception e){
						Tab1To.StringValue = " "; Tab1To.ToolTip = " ";
						string excStr = string.Format ("{0} exception caught", e);
						Log.WriteErrorLog (" " + excStr + " in VC.TVCAPP05");
					}
					// Cc shows the ToString of the whole attendee collection rather than a joined
					// list of names.
					try{Tab1Cc.StringValue = appntObj.Attendees.ToString();  
						Tab1Cc.ToolTip = appntObj.Attendees.ToString();
					}catch(Exception e){
						Tab1Cc.StringValue = " "; Tab1Cc.ToolTip = " ";
						string excStr = string.Format ("{0} exception caught", e);
						Log.WriteErrorLog (" " + excStr + " in VC.TVCAPP06");
					}
					// Bcc is always emptied for appointments.
					try{Tab1Bcc.StringValue = "";  
						Tab1Bcc.ToolTip = "";
					}catch(Exception e){
						Tab1Bcc.StringValue = " "; Tab1Bcc.ToolTip = " ";
						string excStr = string.Format ("{0} exception caught", e);
						Log.WriteErrorLog (" " + excStr + " in VC.TVCAPP07");
					}
					try{Tab1From.StringValue = appntObj.Organizer.DisplayName;
						Tab1From.ToolTip = appntObj.Organizer.DisplayName;
					}catch(Exception e){
						Tab1From.StringValue = " "; Tab1From.ToolTip = " ";
						string excStr = string.Format ("{0} exception caught", e);
						Log.WriteErrorLog (" " + excStr + " in VC.TVCAPP08");
					}
					{//display Attachment category


						Tab1Att.StringValue = " ";
						string attNames = String.Empty;
						try{
							// Appointment attachments offer only Name, so attachments without a
							// name are skipped.
							foreach (Aspose.Email.Attachment att in appntObj.Attachments) {
								string attStr = string.Empty;
								if (att.Name != null)
									attStr = att.Name;
								if (attStr.Length > 0) {
									attNames += attStr;
									attNames += "; ";
								}

							}
							Tab1Att.StringValue = attNames;
							Tab1Att.ToolTip = attNames;
						}catch(Exception e){
							string excStr = string.Format ("{0} exception caught", e);
							Log.WriteErrorLog (" " + excStr + " in VC.TVC02");
						}
					}

				} else if (tableDataSourceObj.TableList [rowNumber].SeventhColumn == 1) {
					//mail item clicked			


					DisableConUI ();
					DisableCalUI ();
					// The body view is shown only for mail rows and is hidden by the other two
					// branches.
					MailBodyLabel.Hidden = false;
					// Header fields come from the row's own columns, while CC, Bcc, attachments
					// and body are read from the message in EighthColumn.
					string fromStr = tableDataSourceObj.TableList [rowNumber].SecondColumn;
					string toStr = tableDataSourceObj.TableList [rowNumber].ThirdColumn;				
					string subjectStr = tableDataSourceObj.TableList [rowNumber].FourthColumn;				
					string dateStr = tableDataSourceObj.TableList [rowNumber].SixthColumn;				

					Tab1From.StringValue = fromStr ; Tab1From.ToolTip = fromStr ; 
					Tab1To.StringValue = toStr ; Tab1To.ToolTip = toStr ; 
					Tab1Sub.StringValue = subjectStr ; Tab1Sub.ToolTip = subjectStr ; 
					Tab1Date.StringValue = dateStr ; Tab1Date.ToolTip = dateStr ; 
					// Cc and Bcc start as a blank, so a message whose CC read throws shows nothing
					// there.
					Tab1Cc.StringValue = " " ; Tab1Bcc.StringValue = " ";
					try{
						// The CC and Bcc reads share one try, so a failure on CC also skips Bcc.
						if (tableDataSourceObj.TableList [rowNumber].EighthColumn.
							CC.ToString() != null) {
							Tab1Cc.StringValue = tableDataSourceObj.TableList [rowNumber].EighthColumn.CC.ToString ();
							Tab1Cc.ToolTip = tableDataSourceObj.TableList [rowNumber].EighthColumn.
								CC.ToString ();
						}
						if (tableDataSourceObj.TableList [rowNumber].EighthColumn.Bcc.ToString () != null) {
							Tab1Bcc.StringValue = tableDataSourceObj.TableList [rowNumber].EighthColumn.Bcc.ToString ();
							Tab1Bcc.ToolTip = tableDataSourceObj.TableList [rowNumber].EighthColumn.Bcc.ToString ();
						}
					}catch(Exception e){
						string excStr = string.Format ("{0} exception caught", e);
						Log.WriteErrorLog (" " + excStr + " in VC.TVC01");
					}

					// The attachment list is built the same way as in the other branches: names
					// joined with "; ", each followed by the separator.
					Tab1Att.StringValue = " ";
					string attNames = String.Empty;
					try{
						
						foreach (Aspose.Email
							.Attachment item in 
							tableDataSourceObj.TableList [rowNumber].EighthColumn.Attachments) {
							string singleAttStr = String.Empty;
							if(item.Name != null){ singleAttStr = item.Name;}
							if(singleAttStr.Length>0){
								attNames += singleAttStr;
								attNames += "; ";
							}
						}
						Tab1Att.StringValue = attNames;
						Tab1Att.ToolTip = attNames; 

					}catch(Exception e){
						string excStr = string.Format ("{0} exception caught", e);
						Log.WriteErrorLog (" " + excStr + " in VC.TVC02");
					}
					// The body is copied into the text view's storage through an NSString cast.
					// This line is outside the inner tries, so a failure here reaches the outer
					// catch.
					MailBodyTextView.TextStorage.MutableString.SetString ((NSString)tableDataSourceObj.TableList [rowNumber].EighthColumn.Body);
				}
			}catch(Exception e){
				// This catch takes anything the inner blocks do not handle, such as a row index
				// beyond TableList.
				string excStr = string.Format ("{0} exception caught", e);
				Log.WriteErrorLog (" " + excStr + " in VC.TVC03");
			}

		}

		/// <summary>
		/// Bound to the outline's click action. It decides whether to cancel a running load, then
		/// clears the table and may start a new load.
		/// </summary>
		[Action ("TreeOutlineViewClick:")]
		void TreeOutlineViewClick (NSObject sender)
		{
			try{
				nint rowNumber = TreeOutlineView.ClickedRow;
				// The clicked row's item is cast to Node, whose Name, FullName and itemFlag drive
				// the rest of the method.
				Node nodeObj = (Node)TreeOutlineView.ItemAtRow (rowNumber);
				curSelectedRowName = nodeObj.Name;
				// A value of 1 means a background load for an earlier folder is still filling the
				// table.
				if (iTableThreadFlag == 1) {
					NSAlert alert = new NSAlert() {
						AlertStyle = NSAlertStyle.Informational,
						InformativeText = "Messages are still being loaded for previously selected folder. Do you want to cancel it?",
						Icon = NSImage.ImageNamed(NSImageName.Caution),
						MessageText = "In Progress"
					};

					alert.AddButton ("Yes");
					alert.AddButton ("No");


					// RunModal blocks until a button is pressed. First is "Yes" because it was
					// added first.
					int result = (int)alert.RunModal ();
					if(result == (int)NSAlertButtonReturn.First)
					{
						// Raising stopFlag asks the running load to end. The UI thread then polls
						// for iTableThreadFlag to clear, but only for nine 50 ms sleeps, about 450
						// ms. After that the new load starts even if the old one is still running.
						stopFlag = 1;
						// Nine 50 ms waits give at most about 450 ms before the new load starts
						// anyway.
						int delayCount = 0;
						while (iTableThreadFlag == 1) {
							delayCount++;
							Thread.Sleep (50);
							if (delayCount > 8) {
								break;
							}
						}

					}
					else{
						// Choosing "No" leaves the running load and the table as they are.
						return;
					}

				}
				// Row 0 and a click off any row both empty the table and footer and start no load.
				if (rowNumber <= 0) {
					FooterLabelText.StringValue = " ";
					tableDataSourceObj.TableList.Clear ();

					ResetMailDetails ();
					RPaneTable.ReloadData ();
					return;
				}



				try{
					// The first tab is selected so that details for the newly chosen folder appear
					// there.
					NSTabViewItem tabObj = TabView.Item (0);
					TabView.Select(tabObj);
				}catch(Exception e){
					string excStr = string.Format ("{0} exception caught", e);
					Log.WriteErrorLog (" " + excStr + " in VC.TOVC01");
				}
				curSelectedRowName = nodeObj.Name;
				// Only nodes with itemFlag 3 have messages to load. Any other node just empties
				// the table.
				if (nodeObj.itemFlag != 3) {
					FooterLabelText.StringValue = " ";
					tableDataSourceObj.TableList.Clear ();
					ResetMailDetails ();
					RPaneTable.ReloadData ();
					return;
				}
				// The table is cleared and reloaded before the load starts, so rows from the old
				// folder vanish at once.
				tableDataSourceObj.TableList.Clear ();



				ResetMailDetails ();
				RPaneTable.ReloadData ();
				FooterLabelText.StringValue = "Loading...";
				// The flag is raised before the worker starts, so a click that comes in the
				// meantime already sees a load in progress.
				iTableThreadFlag = 1;

				BackgroundWorker bckWorker = new BackgroundWorker ();


				bckWorker.DoWork += new System.ComponentModel.DoWorkEventHandler (DisplayMsgInTable);
				// FullName reaches DisplayMsgInTable as the DoWork argument, and that method runs
				// on a thread-pool thread, not the UI thread.
				bckWorker.RunWorkerAsync(nodeObj.FullName);

			}catch(Exception e){
				string excStr = string.Format ("{0} exception caught", e);
				Log.WriteErrorLog (" " + excStr + " in VC.TOVC01");
			}
		}
	}
}
