using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

using ICSharpCode.SharpZipLib.Zip;

using Foundation;
using AppKit;

using Aspose.Email.Calendar;
using Aspose.Email.Mapi;
using Aspose.Email;

namespace MsgViewer
{
	public partial class ViewController : NSViewController
	{
		#region Read Calendar
		/// <summary>
		/// Parses the archive's calendar XML at strPath, writes each appointment as iCalendar text
		/// to a temp file, loads it back as an Appointment, and appends it to the item list. Errors
		/// are logged and never rethrown, so a bad item is skipped and reading goes on.
		/// </summary>
		public void ReadCalendar (string strPath)
		{
			try {
				// UI changes are posted to the main thread, because AppKit views must only be
				// touched there.
				this.BeginInvokeOnMainThread (delegate {
					this.ChangeColumnName("Sender","To");
				});

				string newFilePath = System.IO.Path.GetTempPath();

				// The slash is added only when missing, so the joined path never gets a double
				// separator.
				if (newFilePath.Substring(newFilePath.Length-1,1)!="/")
				{
					newFilePath += "/";
				}

				newFilePath += "TalsaTix/OLMViewer/";
				string tempPath = newFilePath;
				// One fixed file name is reused for every appointment, so each item must be
				// written and loaded before the next one overwrites it.
				newFilePath = newFilePath + "tempCalendarVcf" + ".ics";
				// A file left over from an earlier run is removed before the first appointment is
				// written.
				if (System.IO.File.Exists(newFilePath))
				{
					System.IO.File.Delete(newFilePath);
				}
				if (System.IO.File.Exists(strPath))
				{
					try {
						string Notes = string.Empty; 
						string tempNotes = string.Empty;
						string CCCONTENT = string.Empty;
						string CCNOTE = string.Empty;
						string subject = string.Empty;
						string CCSUBJECT = string.Empty;
						string CCSTART_TIME = string.Empty;
						string CCEND_TIME = string.Empty;
						string CCATTENDEES = string.Empty;
						string CCREQUIRED_ATTENDEES = string.Empty;
						string CCOPTIONAL_ATTENDEES = string.Empty;
						string CCRESOURCES = string.Empty;
						string CCLOCATION = string.Empty;
						string CCEVENT_LOCATION = string.Empty;
						string CCSPEC_DATE = string.Empty;
						string CCRECURRENCE_DESCRIPTION = string.Empty;
						string CCRECURRENCE_UNTIL = string.Empty;
						string CCTIMEZONE = string.Empty;
						string TIMEZONE = string.Empty;
						string CCRECURRENCE = string.Empty;
						string CCRECURRENCE_START_TIME = string.Empty;
						string CCRECURRENCE_END_TIME = string.Empty;
						string CCOCCURRENCES = string.Empty;
						string CCDURATION = string.Empty;
						string CCREMINDER = string.Empty;
						string CCALLDAY = string.Empty;
						string selectedIndex = string.Empty;
						string selectedValue = string.Empty;
						List<string> arraySelectedOptiList = new List<string>();
						string storageDNCCID = string.Empty;
						string organizerID = string.Empty;

						using var reader = new XmlTextReader(strPath);
						// With no resolver, the reader does not fetch external DTDs or entities
						// named in the export.
						reader.XmlResolver = null;

						string strContent = string.Empty;
						string CDATAcontent = string.Empty;
						bool chk = false;
						int index=0;
						while (reader.Read())
						{
							if((reader.Name == "appointments")&&(reader.NodeType == XmlNodeType.Element))
							{
								string strCount = reader.GetAttribute("elementCount");
							}
							try
							{
								try
								{
									// XmlTextReader reports an element's position at the first
									// character of its name, so a tag that starts at the very
									// beginning of a line reports 2. The first such node not named
									// appointments ends the read.
									if(((reader.Name != "appointments") && reader.LinePosition == 2)){break;}
								}
								catch (Exception ex)
								{
									string strErr = String.Format("{0} exception caught", ex);
									Log.WriteErrorLog(" "+strErr+" in VC.RFS102");
								}
								if(chk){break;}
								switch (reader.NodeType)
								{	
								case XmlNodeType.Element:
									if(reader.Name == "appointment")
									{
										// Every per-appointment field is reset here, so a value
										// missing from one appointment does not carry over from
										// the one before.
										Notes = string.Empty; 
										tempNotes = string.Empty;
										organizerID = string.Empty;
										subject = string.Empty;
										CCCONTENT = string.Empty;
										CCNOTE = string.Empty;
										subject = string.Empty;
										CCSUBJECT = string.Empty;
										CCSTART_TIME = string.Empty;
										CCEND_TIME = string.Empty;
										CCATTENDEES = string.Empty;
										CCREQUIRED_ATTENDEES = string.Empty;
										CCOPTIONAL_ATTENDEES = string.Empty;
										CCRESOURCES = string.Empty;
										CCLOCATION = string.Empty;
										CCEVENT_LOCATION = string.Empty;
										CCSPEC_DATE = string.Empty;
										CCRECURRENCE_DESCRIPTION = string.Empty;
										CCRECURRENCE_UNTIL = string.Empty;
										CCTIMEZONE = string.Empty;
										TIMEZONE = string.Empty;
										CCRECURRENCE = string.Empty;
										CCRECURRENCE_START_TIME = string.Empty;
										CCRECURRENCE_END_TIME = string.Empty;
										CCOCCURRENCES = string.Empty;
										CCDURATION = string.Empty;
										CCREMINDER = string.Empty;
										CCALLDAY = string.Empty;
									}
									// strContent keeps the tag of the latest element, so the text
									// node that follows is routed by the element that encloses it.
									strContent = "<"+reader.Name+">";
									break;
								case XmlNodeType.Text:
									// The variable names do not always match the tags they
									// receive. For example, the interval goes to CCATTENDEES and
									// the start time zone goes to CCLOCATION. The iCalendar
									// builder below depends on this mapping.
									if(strContent == "<OPFCalendarEventCopySummary>")
									{
										CCSUBJECT = reader.Value;
									}
									else if(strContent == "<OPFCalendarEventCopyStartTime>")
									{
										CCSTART_TIME = reader.Value;
									}
									else if(strContent == "<OPFCalendarEventCopyEndTime>")
									{
										CCEND_TIME = reader.Value;
									}
									else if(strContent == "<OPFCalendarEventCopyDescription>")
									{
										Notes = reader.Value;
									}
									else if(strContent ==  "<OPFCalendarEventCopyDescriptionPlain>")
									{
										tempNotes = reader.Value;
									}
									else if(strContent ==  "<OPFCalendarEventCopyTimeZone>")
									{
										CCTIMEZONE = reader.Value;
									}
									else if(strContent ==  "<OPFCalendarEventGetIsAllDayEvent>")
									{
										CCALLDAY = reader.Value;
									}
									else if(strContent ==  "<OPFCalendarEventGetIsPrivate>")
									{
										CCRECURRENCE = reader.Value;
									}
									else if(strContent ==  "<OPFCalendarEventCopyFreeBusyStatus>")
									{
										CCOCCURRENCES = reader.Value;
									}
									else if(strContent ==  "<OPFRecurrencePatternType>")
									{
										CCRECURRENCE_DESCRIPTION = reader.Value;
									}
									else if(strContent ==  "<OPFRecurrenceGetOccurenceCount>")
									{
										CCDURATION = reader.Value;
									}
									else if(strContent ==  "<OPFRecurrencePatternInterval>")
									{
										CCATTENDEES = reader.Value;
									}
									else if(strContent ==  "<OPFRecurrencePatternDayOfMonth>")
									{
										CCSPEC_DATE = reader.Value;
									}
									else if(strContent ==  "<OPFRecurrencePatternMonth>")
									{
										CCRESOURCES = reader.Value;
									}
									else if(strContent ==  "<OPFCalendarEventCopyStartTimeZone>")
									{
										CCLOCATION =reader.Value;
									}
									else if(strContent ==  "<OPFCalendarEventCopyLocation>")
									{
										CCEVENT_LOCATION = reader.Value;
									}
									else if(strContent ==  "<OPFRecurrenceGetPatternEndDate>")
									{
										// The end date takes the same basic form as the start time.
										CCRECURRENCE_UNTIL = reader.Value.Replace("-","").Replace(":","");
									}
									break;
								case XmlNodeType.EndElement:
									try
									{
										if(reader.Name == "appointment")
										{
											try
											{
												// An occurrence count of "1E0" is cleared, so no
												// COUNT part is written to the RRULE.
												if(CCDURATION == "1E0"){CCDURATION="";}
											}
											catch (Exception ex)
											{
												string strErr = String.Format("{0} exception caught", ex);
												Log.WriteErrorLog(" "+strErr+" in VC.RFS104");
											}
											try
											{
												if(subject.Length > 0)
												{
													Notes = subject;
												}
												else if(CCCONTENT.Length > 0)
												{
													Notes = CCCONTENT;
												}
											}
											catch (Exception ex)
											{
												string strErr = String.Format("{0} exception caught", ex);
												Log.WriteErrorLog(" "+strErr+" in VC.RFS105");
											}
											try
											{
												// Pattern types not listed here pass through
												// unchanged and are still written after "RRULE:".
												if(CCRECURRENCE_DESCRIPTION == "OPFRecurrencePatternAbsoluteYearly")
												{
													CCRECURRENCE_DESCRIPTION = "FREQ=YEARLY";
												}
												else if(CCRECURRENCE_DESCRIPTION == "OPFRecurrencePatternRelativeYearly")
												{
													CCRECURRENCE_DESCRIPTION = "FREQ=YEARLY";
												}
												else if(CCRECURRENCE_DESCRIPTION == "OPFRecurrencePatternRelativeMonthly" || CCRECURRENCE_DESCRIPTION == "OPFRecurrencePatternAbsoluteMonthly")
												{
													CCRECURRENCE_DESCRIPTION = "FREQ=MONTHLY";
												}
												else if(CCRECURRENCE_DESCRIPTION == "OPFRecurrencePatternWeekly")
												{
													CCRECURRENCE_DESCRIPTION = "FREQ=WEEKLY";
												}
												else if(CCRECURRENCE_DESCRIPTION == "OPFRecurrencePatternDaily")
												{
													CCRECURRENCE_DESCRIPTION = "FREQ=DAILY";
												}
											}
											catch (Exception ex)
											{
												string strErr = String.Format("{0} exception caught", ex);
												Log.WriteErrorLog(" "+strErr+" in VC.RFS106");
											}
											try
											{
												// Only one of the two zone fields gets the "TZID="
												// prefix. CCLOCATION is prefixed only when
												// CCTIMEZONE is empty, which is also the only case
												// where timeZone1 falls back to it. The name is
												// quoted, since it may hold a colon, as in
												// "(UTC+05:30) Chennai".
												if(CCTIMEZONE.Length > 0)
												{
													CCTIMEZONE = "TZID=\""+CCTIMEZONE+"\"";
												}
												else if(CCLOCATION.Length>0)
												{
													CCLOCATION = "TZID=\""+CCLOCATION+"\"";
												}
											}
											catch (Exception ex)
											{
												string strErr = String.Format("{0} exception caught", ex);
												Log.WriteErrorLog(" "+strErr+" in VC.RFS107");
											}
											try
											{
												// Dashes and colons are stripped to give the
												// iCalendar basic form. For example,
												// "2015-03-04T09:30:00" becomes "20150304T093000".
												// Any other suffix is kept.
												if(CCSTART_TIME.Length>0)                                                             {
													CCSTART_TIME = CCSTART_TIME.Replace("-","");                                      
													CCSTART_TIME = CCSTART_TIME.Replace(":","");                                      
												}                                                                                     
												if(CCEND_TIME.Length>0)                                                               {
													CCEND_TIME = CCEND_TIME.Replace("-","");                                          
													CCEND_TIME = CCEND_TIME.Replace(":","");                                          
												}
											}
											catch (Exception ex)
											{
												string strErr = String.Format("{0} exception caught", ex);
												Log.WriteErrorLog(" "+strErr+" in VC.RFS108");
											}

											DateTime intTime = DateTime.Today;
											DateTime endTime = DateTime.Today;

											string STime1 = CCSTART_TIME;
											string ETime1 = CCEND_TIME;
											string Subject1 = CCSUBJECT;
											string Notes1 = Notes;
											string location1 = CCEVENT_LOCATION;
											string organizer1 = organizerID;
											string categories1 = CCNOTE;
											string freeBusy1 = CCOCCURRENCES;
											string isPrivate1 = CCRECURRENCE;
											string isAllDayEvent1 = CCALLDAY;
											string timeZone1 = CCTIMEZONE;
											string recurrencePatternType1 = CCRECURRENCE_DESCRIPTION;

											List<string> attendeesDA = arraySelectedOptiList;

											// By this point CCLOCATION already carries its "TZID="
											// prefix, so timeZone1 is either empty or starts with
											// "TZID=".
											if(timeZone1 == "" && CCLOCATION.Length > 0)
											{
												timeZone1 = CCLOCATION;
											}

											string sbBuilder = "BEGIN:VCALENDAR"; 
											sbBuilder = sbBuilder + "\n";
											sbBuilder = sbBuilder + "VERSION:2.0"; 
											sbBuilder = sbBuilder + "\n"; 

											bool isUtc = false;

											try
											{
												if(timeZone1.IndexOf("TZID",0,4, StringComparison.CurrentCultureIgnoreCase)==0)
												{
													isUtc = true;
												}
											}
											catch (Exception ex)
											{
												string strErr = String.Format("{0} exception caught", ex);
												Log.WriteErrorLog(" "+strErr+" in VC.RFS109");
											}

											sbBuilder = sbBuilder + "BEGIN:VEVENT"; 
											sbBuilder = sbBuilder + "\n";

											for (int i=0; i < attendeesDA.Count; i++)
											{
												sbBuilder = sbBuilder + "ATTENDEE;CN="+attendeesDA[i]+";RSVP=TRUE:mailto:"+attendeesDA[i];
												sbBuilder = sbBuilder + "\n";
											}
											if(STime1.Length > 0)
											{ 
												if(timeZone1.Length > 0)
												{
													// Produces, for example, "DTSTART;TZID=\"Pacific
													// Standard Time\":20150304T093000".
													sbBuilder = sbBuilder + "DTSTART;"+ timeZone1.ToString() + ":"+STime1.ToString(); 
												}
												else
												{
													sbBuilder = sbBuilder + "DTSTART:"+STime1.ToString();
												}
												sbBuilder = sbBuilder + "\n";
											}
											if(ETime1.Length > 0)
											{
												// For a recurring item, the end keeps its own time
												// of day but takes the start's date. For example,
												// start "20150304T093000" and end "20150310T103000"
												// give "20150304T103000". If the start has no 'T',
												// the end is left as just its "T..." part.
												if(recurrencePatternType1.Length > 0)
												{
													string sDmyT = intTime.ToString();
													int fichr = sDmyT.IndexOf(' ',0);
													if(fichr != -1)
													{
														sDmyT = sDmyT.Substring(0,fichr);
													}
													string sEmyT = endTime.ToString();
													int fichr1 = sEmyT.IndexOf(' ',0);
													if(fichr1 != -1)
													{ 
														sEmyT = sEmyT.Substring(fichr1,sEmyT.Length-fichr1);
													}
													endTime = Convert.ToDateTime(sDmyT+sEmyT);
													string sDate1 = "";
													string eTime1 = "";
													int schrt = STime1.IndexOf('T',0);
													if(schrt != -1)
													{
														sDate1 = STime1.Substring(0,schrt);
													}

													eTime1 = ETime1;
													schrt = eTime1.IndexOf('T',0);
													if(schrt != -1)
													{
														eTime1 = eTime1.Remove(0,schrt);
													}
													ETime1 = sDate1 + eTime1;

												}

												if(timeZone1.Length > 0)
												{
													sbBuilder = sbBuilder + "DTEND;" + timeZone1.ToString() + ":"+ETime1.ToString();
												}
												else
												{
													sbBuilder = sbBuilder + "DTEND:" + ETime1.ToString();
												}
												sbBuilder = sbBuilder + "\n";
											}
											if(Subject1.Length > 0)
											{
												sbBuilder = sbBuilder + "SUMMARY;CHARSET=UTF-8:"+EscapeCalendarText(Subject1);
												sbBuilder = sbBuilder + "\n";
											}
											if(Notes1.Length > 0)
											{
												sbBuilder = sbBuilder + "DESCRIPTION;CHARSET=UTF-8:"+EscapeCalendarText(Notes1);
												sbBuilder = sbBuilder + "\n";
											}
											if(location1.Length > 0)
											{
												sbBuilder = sbBuilder + "LOCATION;CHARSET=UTF-8:"+EscapeCalendarText(location1);
												sbBuilder = sbBuilder + "\n";
											}
											if(organizer1.Length>0)
											{
												sbBuilder = sbBuilder + "ORGANIZER;CHARSET=UTF-8:"+organizer1;
												sbBuilder = sbBuilder + "\n";
											}
											if(categories1.Length>0)
											{
												sbBuilder = sbBuilder + "PRIORITY:"+categories1;
												sbBuilder = sbBuilder + "\n";
											}
											if(freeBusy1.Length>0)
											{                                                                                        
												// "1" maps to BUSY and "0" to FREE. Any other value
												// writes the property with an empty value.
												sbBuilder = sbBuilder + "X-MICROSOFT-CDO-INTENDEDSTATUS:";                             
												if(freeBusy1 == "1")                                                                
												{                                                                                    
													sbBuilder = sbBuilder + "BUSY";                                                     
												}                                                                                    
												else if(freeBusy1 == "0")                                                           
												{                                                                                    
													sbBuilder = sbBuilder + "FREE";                                                     
												}                                                                                    
												sbBuilder = sbBuilder + "\n";                                                          
											} 
											// Any non-empty text from
											// OPFCalendarEventGetIsPrivate, whatever its value,
											// marks the event private.
											if(isPrivate1.Length>0)                                                                  
											{                                                                                        
												sbBuilder = sbBuilder + "CLASS:PRIVATE";                                            
												sbBuilder = sbBuilder + "\n";                                                          
											} 
											// Any non-empty all-day text writes the flag, whatever
											// its value.
											if(isAllDayEvent1.Length > 0)
											{
												sbBuilder = sbBuilder + "X-DCM-ALLDAY:1";
												sbBuilder = sbBuilder + "\n";
											}

											// Parts are appended in a fixed order, for example
											// "RRULE:FREQ=WEEKLY;INTERVAL=2;BYMONTHDAY=4;COUNT=5".
											// Empty parts are left out.
											if(recurrencePatternType1.Length > 0)
											{
												sbBuilder = sbBuilder + "RRULE:"+recurrencePatternType1;
												if(CCRECURRENCE_UNTIL.Length>0)
												{
													sbBuilder = sbBuilder + ";UNTIL="+CCRECURRENCE_UNTIL;
												}
												if(CCREQUIRED_ATTENDEES.Length>0)
												{
													sbBuilder = sbBuilder + ";BYDAY="+CCREQUIRED_ATTENDEES;
												}
												if(CCATTENDEES.Length>0)
												{
													sbBuilder = sbBuilder + ";INTERVAL="+CCATTENDEES;
												}
												if(CCSPEC_DATE.Length>0)
												{
													sbBuilder = sbBuilder + ";BYMONTHDAY="+CCSPEC_DATE;
												}
												if(CCRESOURCES.Length>0)
												{
													sbBuilder = sbBuilder + ";BYMONTH="+CCRESOURCES;
												}
												if(CCDURATION.Length>0)
												{
													sbBuilder = sbBuilder + ";COUNT="+CCDURATION;
												}

												sbBuilder = sbBuilder + "\n";
											}

											sbBuilder = sbBuilder + "END:VEVENT"; 
											sbBuilder = sbBuilder + "\n";

											sbBuilder = sbBuilder + "END:VCALENDAR"; 
											sbBuilder = sbBuilder + "\n";

											StreamWriter sw2 = null;
											try
											{
												// StreamWriter does not create folders, so the temp
												// subfolder must already exist for this write to
												// succeed.
												sw2 = new StreamWriter(newFilePath);
												if (sw2 != null)
												{
													sw2.Write(sbBuilder);
													sw2.Write("\n");
													sw2.Close();
												}
											}
											catch (Exception ex)
											{
												string strErr = String.Format("{0} exception caught", ex);
												Log.WriteErrorLog(" "+strErr+" in VC.RFS111");
												try
												{
													sw2.Write(sbBuilder);
													sw2.Write("\n");
												}
												catch (Exception ex2)
												{
													string strErr2 = String.Format("{0} exception caught", ex2);
													Log.WriteErrorLog(" "+strErr2+" in VC.RFS112");
												}
												sw2?.Close();
											}
											try
											{
												MapiCalendar message1 = null;
												// The appointment is read back from the temp file
												// just written. Only a non-null result is counted
												// and listed.
												Aspose.Email.Calendar.Appointment appointment1 = Appointment.Load(newFilePath);
												if(appointment1 != null)
												{
													index ++;
													// The time zone text carries a "(UTC±hh:mm)" offset.
													// This offset is added to or subtracted from the
													// loaded start and end times.
													if(CCLOCATION.Length > 0)
													{
														try
														{
															int fichr2 = CCLOCATION.IndexOf("(UTC",StringComparison.CurrentCulture);
															if(fichr2 != -1)
															{
																int fichr3 = CCLOCATION.IndexOf(")",fichr2,StringComparison.CurrentCulture);
																if(fichr3 != -1)
																{
																	// For example, "TZID=\"(UTC+05:30) Chennai\"" gives
																	// "UTC+05:30", then "+05:30". That becomes 5 hours
																	// plus 30 minutes added. "(UTC-08:00)" subtracts 8
																	// hours. "(UTC)" leaves nothing, so no shift is
																	// made.
																	string diffTimeZn = CCLOCATION.Substring(fichr2+1, fichr3-fichr2-1);
																	diffTimeZn = diffTimeZn.Replace("UTC","");
																	if(diffTimeZn.Length>0)
																	{
																		if(diffTimeZn.IndexOf('+') == 0)
																		{
																			diffTimeZn = diffTimeZn.Replace("+","");
																			string[] timeDiff = System.Text.RegularExpressions.Regex.Split(diffTimeZn,":");
																			if(timeDiff.Length > 1)
																			{
																				// Convert.ToInt16 throws on non-numeric parts. That
																				// throw is caught below, and the dates are then left
																				// unadjusted.
																				int days1 = Convert.ToInt16(timeDiff[0]);
																				int mins1 = Convert.ToInt16(timeDiff[1]);
																				DateTime sMailDateAdj = appointment1.StartDate;
																				DateTime eMailDateAdj = appointment1.EndDate;
																				sMailDateAdj = sMailDateAdj.AddHours(Convert.ToInt16(days1));
																				sMailDateAdj = sMailDateAdj.AddMinutes(Convert.ToInt16(mins1));
																				eMailDateAdj = eMailDateAdj.AddHours(Convert.ToInt16(days1));
																				eMailDateAdj = eMailDateAdj.AddMinutes(Convert.ToInt16(mins1));
																				appointment1.StartDate = sMailDateAdj;
																				appointment1.EndDate = eMailDateAdj;
																			}
																		}
																		else
																		{
																			diffTimeZn = diffTimeZn.Replace("-","");
																			string[] timeDiff = System.Text.RegularExpressions.Regex.Split(diffTimeZn,":");
																			if(timeDiff.Length > 1)
																			{
																				int days1 = Convert.ToInt16(timeDiff[0]);
																				int mins1 = Convert.ToInt16(timeDiff[1]);
																				DateTime sMailDateAdj = appointment1.StartDate;
																				DateTime eMailDateAdj = appointment1.EndDate;
																				sMailDateAdj = sMailDateAdj.Subtract(TimeSpan.FromHours(days1));
																				sMailDateAdj = sMailDateAdj.Subtract(TimeSpan.FromMinutes(mins1));
																				eMailDateAdj = eMailDateAdj.Subtract(TimeSpan.FromHours(days1));
																				eMailDateAdj = eMailDateAdj.Subtract(TimeSpan.FromMinutes(mins1));
																				appointment1.StartDate = sMailDateAdj;
																				appointment1.EndDate = eMailDateAdj;
																			}
																		}
																	}
																}
															}
														}
														catch (Exception ex)
														{
															string strErr = String.Format("{0} exception caught", ex);
															Log.WriteErrorLog(" "+strErr+" in VC.RFS115");
														}
													}
													MailMessage eMsg = new MailMessage();
													try
													{
														// The MAPI calendar is built by wrapping the
														// appointment as a request view in an empty mail
														// message. If that fails, message1 is set to null.
														eMsg.AddAlternateView(appointment1.RequestApointment());
														message1 = (MapiCalendar)Aspose.Email.Mapi.MapiMessage.FromMailMessage(eMsg).ToMapiMessageItem();
													}
													catch (Exception ex)
													{
														message1 = null;
														string strErr = String.Format("{0} exception caught", ex);
														Log.WriteErrorLog(" "+strErr+" in VC.RFS116");
													}

													// The MAPI copy takes the adjusted dates only when
													// an offset could have been applied.
													if(CCLOCATION.Length > 0)
													{
														try
														{
															message1.StartDate = appointment1.StartDate;
															message1.EndDate = appointment1.EndDate;
														}
														catch (Exception ex)
														{
															string strErr = String.Format("{0} exception caught", ex);
															Log.WriteErrorLog(" "+strErr+" in VC.RFS117");
														}
													}
													try
													{
														if(appointment1 != null && appointment1.Attendees != null && appointment1.Attendees.Count > 0)
														{
															MapiRecipientCollection mapiRecipColl = new MapiRecipientCollection();
															for(int i=0; i < appointment1.Attendees.Count;i++)
															{
																// Each attendee's string form is used as both the
																// address and the display name.
																mapiRecipColl.Add(appointment1.Attendees[i].ToString(),appointment1.Attendees[i].ToString(),MapiRecipientType.MAPI_TO);
															}
															MapiCalendarAttendees attend = new MapiCalendarAttendees();
															attend.AppointmentRecipients = mapiRecipColl;
															attend.ResponseRequested = false;
															message1.Attendees = attend;
														}
													}
													catch (Exception ex)
													{
														string strErr = String.Format("{0} exception caught", ex);
														Log.WriteErrorLog(" "+strErr+" in VC.RFS118");
													}
													var objSelectedRecurrenceType = "false";
													var objSelectedRecurrenceInterval = " ";
													// The organizer column holds a single space when
													// there is no organizer, and is empty when the
													// organizer has no display name.
													if(appointment1.Organizer != null)
													{
														if(appointment1.Organizer.DisplayName!= null && appointment1.Organizer.DisplayName.Length>0)
														{
															objSelectedRecurrenceInterval = appointment1.Organizer.DisplayName;
														}
														else
														{
															objSelectedRecurrenceInterval ="";
														}

													}
													var objSelectedRecurrenceInterval1 = "";
													if(appointment1.Attendees.ToString() == null || appointment1.Attendees.ToString().Length <= 0)
													{
														objSelectedRecurrenceInterval1 ="";
													}
													else
													{
														objSelectedRecurrenceInterval1 = appointment1.Attendees.ToString();
													}
													tableDataSourceObj.TableList.Add (new Table (objSelectedRecurrenceType, objSelectedRecurrenceInterval, objSelectedRecurrenceInterval1, appointment1.Summary, "", "", 3, null, null, appointment1));
													// curMsgCount is the running total shown by the
													// footer label. It goes up once per listed item.
													curMsgCount++;
													this.BeginInvokeOnMainThread (delegate {
														this.RefreshTable();
													});
													this.BeginInvokeOnMainThread (delegate {
														this.UpdateLoadingCountFooterLabel();
													});
													// A stop request is checked only after an item has
													// been listed. The current item always finishes
													// first.
													if(stopFlag == 1)
													{
														reader.Close();
														return;
													}
												}
											}
											catch (Exception ex)
											{
												string strErr = String.Format("{0} exception caught", ex);
												Log.WriteErrorLog(" "+strErr+" in VC.RFS123");
											}
										}
									}
									catch (Exception ex)
									{
										string strErr = String.Format("{0} exception caught", ex);
										Log.WriteErrorLog(" "+strErr+" in VC.RFS124");
									}
									// After a closing tag, text nodes match none of the
									// opening-tag names, so stray text between elements is
									// ignored.
									strContent = "</"+reader.Name+">";
									break;
								}
							}
							catch (Exception ex)
							{
								string strErr = String.Format("{0} exception caught", ex);
								Log.WriteErrorLog(" "+strErr+" in VC.RFS125");
							}
						}
						reader.Close();
					}
					catch (Exception ex)
					{
						string strErr = String.Format("{0} exception caught", ex);
						Log.WriteErrorLog(" "+strErr+" in VC.RFS126");
					}
				}
			} catch (Exception ex) {
				string strErr = String.Format ("{0} exception caught", ex);
				Log.WriteErrorLog (" " + strErr + " in VC.RFS127");
			}
		}

		/// <summary>
		/// A TEXT value for an iCalendar property line: backslashes, semicolons and commas are
		/// escaped with a backslash and line breaks become "\n", so the value stays on its line.
		/// </summary>
		static string EscapeCalendarText(string text)
		{
			return text.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
		}

		#endregion

	}
}
