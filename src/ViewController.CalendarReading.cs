/*
 * Turns an XML export of calendar appointments into rows of the message table, one appointment at
 * a time. ReadCalendar streams the XML with XmlTextReader and remembers the most recently opened
 * element, so each text node can be filed into a per-appointment field; those fields are reset
 * whenever an appointment element opens. When the appointment closes, the fields are put into
 * iCalendar form, written as a one-event VCALENDAR to a fixed temporary .ics file, and loaded back
 * with Aspose.Email as an Appointment. The appointment may then be shifted by the UTC offset in
 * its start-zone name, converted to a MAPI calendar item and added to tableDataSourceObj, with
 * table refreshes queued to the main thread. Errors are logged with a code and swallowed at each
 * stage, so most failures inside one appointment skip only that appointment, while an exception
 * from the XML reader itself ends the read.
 */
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
		/// Reads every appointment in the XML file at strPath and adds one table row for each that
		/// loads. If strPath does not exist, only the column rename and the deletion of the
		/// temporary file take place, and nothing is logged. The method returns early once stopFlag
		/// is 1 after a row is added.
		/// </summary>
		public void ReadCalendar (string strPath)
		{
			try {
				// BeginInvokeOnMainThread only queues the rename, so it runs asynchronously and
				// may happen after reading has already started.
				this.BeginInvokeOnMainThread (delegate {
					this.ChangeColumnName("Sender","To");
				});

				// The temporary directory is given a trailing "/" if it lacks one, so the
				// subfolder name below joins onto it correctly; for example ".../T" becomes
				// ".../T/".
				string newFilePath = System.IO.Path.GetTempPath();

				if (newFilePath.Substring(newFilePath.Length-1,1)!="/")
				{
					newFilePath += "/";
				}

				// Nothing here creates this subfolder, so it must already exist; if it does not,
				// the StreamWriter further down throws and that is logged.
				newFilePath += "TalsaTix/OLMViewer/";
				string tempPath = newFilePath;
				// The same path is overwritten for every appointment; deleting it first removes
				// whatever an earlier read left behind.
				newFilePath = newFilePath + "tempCalendarVcf" + ".ics";
				if (System.IO.File.Exists(newFilePath))
				{
					System.IO.File.Delete(newFilePath);
				}
				// A missing input file is not treated as an error and is not logged.
				if (System.IO.File.Exists(strPath))
				{
					try {
						// These hold the raw text of the current appointment. An empty value means
						// absent, and the matching iCalendar property or RRULE part is then left
						// out.
						string Notes = string.Empty; 
						string tempNotes = string.Empty;
						string CCCONTENT = string.Empty;
						string CCPRIORITY = string.Empty;
						string subject = string.Empty;
						string CCSUBJECT = string.Empty;
						string CCSTART_TIME = string.Empty;
						string CCEND_TIME = string.Empty;
						string CCINTERVAL = string.Empty;
						string CCBYDAY = string.Empty;
						string CCOPTIONAL_ATTENDEES = string.Empty;
						string CCBYMONTH = string.Empty;
						string CCSTART_TIMEZONE = string.Empty;
						string CCEVENT_LOCATION = string.Empty;
						string CCBYMONTHDAY = string.Empty;
						string CCRECURRENCE_TYPE = string.Empty;
						string CCRECURRENCE_UNTIL = string.Empty;
						string CCTIMEZONE = string.Empty;
						string TIMEZONE = string.Empty;
						string CCPRIVATE = string.Empty;
						string CCRECURRENCE_START_TIME = string.Empty;
						string CCRECURRENCE_END_TIME = string.Empty;
						string CCFREEBUSY = string.Empty;
						string CCCOUNT = string.Empty;
						string CCREMINDER = string.Empty;
						string CCALLDAY = string.Empty;
						string selectedIndex = string.Empty;
						string selectedValue = string.Empty;
						List<string> attendeeList = new List<string>();
						string storageDNCCID = string.Empty;
						string organizerID = string.Empty;

						using var reader = new XmlTextReader(strPath);
						// With no resolver, the reader does not fetch external DTDs or entities
						// named in the document.
						reader.XmlResolver = null;

						string strContent = string.Empty;
						string CDATAcontent = string.Empty;
						bool stopReading = false;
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
									// Reading stops at the first node that is not named
									// appointments and whose LinePosition is 2. Any appointments
									// after that node are not read.
									if(((reader.Name != "appointments") && reader.LinePosition == 2)){break;}
								}
								catch (Exception ex)
								{
									string strErr = String.Format("{0} exception caught", ex);
									Log.WriteErrorLog(" "+strErr+" in VC.RFS102");
								}
								if(stopReading){break;}
								switch (reader.NodeType)
								{	
								case XmlNodeType.Element:
									// Resetting at each opening appointment tag keeps values from
									// the previous appointment from leaking into this one; a field
									// that this appointment lacks stays empty. A self-closing
									// appointment element produces no EndElement node, so it never
									// yields a row.
									if(reader.Name == "appointment")
									{
										Notes = string.Empty; 
										tempNotes = string.Empty;
										organizerID = string.Empty;
										subject = string.Empty;
										CCCONTENT = string.Empty;
										CCPRIORITY = string.Empty;
										subject = string.Empty;
										CCSUBJECT = string.Empty;
										CCSTART_TIME = string.Empty;
										CCEND_TIME = string.Empty;
										CCINTERVAL = string.Empty;
										CCBYDAY = string.Empty;
										CCOPTIONAL_ATTENDEES = string.Empty;
										CCBYMONTH = string.Empty;
										CCSTART_TIMEZONE = string.Empty;
										CCEVENT_LOCATION = string.Empty;
										CCBYMONTHDAY = string.Empty;
										CCRECURRENCE_TYPE = string.Empty;
										CCRECURRENCE_UNTIL = string.Empty;
										CCTIMEZONE = string.Empty;
										TIMEZONE = string.Empty;
										CCPRIVATE = string.Empty;
										CCRECURRENCE_START_TIME = string.Empty;
										CCRECURRENCE_END_TIME = string.Empty;
										CCFREEBUSY = string.Empty;
										CCCOUNT = string.Empty;
										CCREMINDER = string.Empty;
										CCALLDAY = string.Empty;
									}
									// Records the last opened element in tag form, for example
									// "<OPFCalendarEventCopySummary>", so the Text case knows
									// which field the next text belongs to.
									strContent = "<"+reader.Name+">";
									break;
								// Only Text nodes are captured; CDATA and other node types match
								// no case. An element with no content produces no Text node, so
								// its field keeps the empty value set at the appointment start.
								case XmlNodeType.Text:
									// The match is on the exact last opened tag, so text that
									// follows a closing tag (strContent then starts with "</") is
									// ignored. The two description elements are kept apart:
									// CopyDescription goes into Notes and the plain one into
									// tempNotes.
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
										CCPRIVATE = reader.Value;
									}
									else if(strContent ==  "<OPFCalendarEventCopyFreeBusyStatus>")
									{
										CCFREEBUSY = reader.Value;
									}
									else if(strContent ==  "<OPFRecurrencePatternType>")
									{
										CCRECURRENCE_TYPE = reader.Value;
									}
									else if(strContent ==  "<OPFRecurrenceGetOccurenceCount>")
									{
										CCCOUNT = reader.Value;
									}
									else if(strContent ==  "<OPFRecurrencePatternInterval>")
									{
										CCINTERVAL = reader.Value;
									}
									else if(strContent ==  "<OPFRecurrencePatternDayOfMonth>")
									{
										CCBYMONTHDAY = reader.Value;
									}
									else if(strContent ==  "<OPFRecurrencePatternMonth>")
									{
										CCBYMONTH = reader.Value;
									}
									else if(strContent ==  "<OPFCalendarEventCopyStartTimeZone>")
									{
										CCSTART_TIMEZONE =reader.Value;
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
								// All work for an appointment happens when its closing tag is
								// reached, after every child element has been read into the
								// fields.
								case XmlNodeType.EndElement:
									try
									{
										if(reader.Name == "appointment")
										{
											try
											{
												// A count written as "1E0" is cleared, so the rule
												// gets no COUNT part for it.
												if(CCCOUNT == "1E0"){CCCOUNT="";}
											}
											catch (Exception ex)
											{
												string strErr = String.Format("{0} exception caught", ex);
												Log.WriteErrorLog(" "+strErr+" in VC.RFS104");
											}
											try
											{
												// subject and then CCCONTENT take precedence over
												// the description text whenever either one is
												// non-empty.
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
												// Absolute and relative yearly patterns both become
												// FREQ=YEARLY, and both monthly kinds become
												// FREQ=MONTHLY. Any value not listed passes through
												// unchanged and is written after "RRULE:" as it
												// stands.
												if(CCRECURRENCE_TYPE == "OPFRecurrencePatternAbsoluteYearly")
												{
													CCRECURRENCE_TYPE = "FREQ=YEARLY";
												}
												else if(CCRECURRENCE_TYPE == "OPFRecurrencePatternRelativeYearly")
												{
													CCRECURRENCE_TYPE = "FREQ=YEARLY";
												}
												else if(CCRECURRENCE_TYPE == "OPFRecurrencePatternRelativeMonthly" || CCRECURRENCE_TYPE == "OPFRecurrencePatternAbsoluteMonthly")
												{
													CCRECURRENCE_TYPE = "FREQ=MONTHLY";
												}
												else if(CCRECURRENCE_TYPE == "OPFRecurrencePatternWeekly")
												{
													CCRECURRENCE_TYPE = "FREQ=WEEKLY";
												}
												else if(CCRECURRENCE_TYPE == "OPFRecurrencePatternDaily")
												{
													CCRECURRENCE_TYPE = "FREQ=DAILY";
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
												// prefix. CCSTART_TIMEZONE is prefixed only when
												// CCTIMEZONE is empty, which is also the only case
												// where timeZone1 falls back to it. The name is
												// quoted, since it may hold a colon, as in
												// "(UTC+05:30) Chennai".
												if(CCTIMEZONE.Length > 0)
												{
													CCTIMEZONE = "TZID=\""+CCTIMEZONE+"\"";
												}
												else if(CCSTART_TIMEZONE.Length>0)
												{
													CCSTART_TIMEZONE = "TZID=\""+CCSTART_TIMEZONE+"\"";
												}
											}
											catch (Exception ex)
											{
												string strErr = String.Format("{0} exception caught", ex);
												Log.WriteErrorLog(" "+strErr+" in VC.RFS107");
											}
											try
											{
												// Turns an extended timestamp into the basic
												// iCalendar form, for example "2015-03-04T09:30:00"
												// into "20150304T093000". A trailing zone mark such
												// as "Z" is kept.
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

											// Both values are only used in the recurring DTEND
											// branch below.
											DateTime startDate = DateTime.Today;
											DateTime endTime = DateTime.Today;

											string STime1 = CCSTART_TIME;
											string ETime1 = CCEND_TIME;
											string Subject1 = CCSUBJECT;
											string Notes1 = Notes;
											string location1 = CCEVENT_LOCATION;
											string organizer1 = organizerID;
											string priority1 = CCPRIORITY;
											string freeBusy1 = CCFREEBUSY;
											string isPrivate1 = CCPRIVATE;
											string isAllDayEvent1 = CCALLDAY;
											string timeZone1 = CCTIMEZONE;
											string recurrencePatternType1 = CCRECURRENCE_TYPE;

											List<string> attendeesDA = attendeeList;

											// By this point CCSTART_TIMEZONE already carries its "TZID="
											// prefix, so timeZone1 is either empty or starts with
											// "TZID=".
											if(timeZone1 == "" && CCSTART_TIMEZONE.Length > 0)
											{
												timeZone1 = CCSTART_TIMEZONE;
											}

											// The text is built with "\n" line ends, and lines are
											// never folded, so a long property stays on one line.
											string sbBuilder = "BEGIN:VCALENDAR"; 
											sbBuilder = sbBuilder + "\n";
											sbBuilder = sbBuilder + "VERSION:2.0"; 
											sbBuilder = sbBuilder + "\n"; 

											bool hasTzidPrefix = false;

											try
											{
												if(timeZone1.IndexOf("TZID",0,4, StringComparison.CurrentCultureIgnoreCase)==0)
												{
													hasTzidPrefix = true;
												}
											}
											catch (Exception ex)
											{
												string strErr = String.Format("{0} exception caught", ex);
												Log.WriteErrorLog(" "+strErr+" in VC.RFS109");
											}

											sbBuilder = sbBuilder + "BEGIN:VEVENT"; 
											sbBuilder = sbBuilder + "\n";

											// Each attendee string serves as both the CN parameter
											// and the mailto address.
											for (int i=0; i < attendeesDA.Count; i++)
											{
												sbBuilder = sbBuilder + "ATTENDEE;CN="+attendeesDA[i]+";RSVP=TRUE:mailto:"+attendeesDA[i];
												sbBuilder = sbBuilder + "\n";
											}
											// DTSTART is written only when a start time exists.
											// Without a zone the time has no TZID and is written
											// exactly as it was read.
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
												// For a recurring event, DTEND must be the end of
												// the first occurrence, so the date part of the
												// start is joined to the time part of the end.
												if(recurrencePatternType1.Length > 0)
												{
													// endTime is rebuilt from today's date text and its
													// own time text, both formatted in the current
													// culture. If Convert.ToDateTime throws, the catch
													// around this end-element handling skips the
													// appointment.
													string startDateText = startDate.ToString();
													int startSpaceIndex = startDateText.IndexOf(' ',0);
													if(startSpaceIndex != -1)
													{
														startDateText = startDateText.Substring(0,startSpaceIndex);
													}
													string endTimeText = endTime.ToString();
													int endSpaceIndex = endTimeText.IndexOf(' ',0);
													if(endSpaceIndex != -1)
													{ 
														endTimeText = endTimeText.Substring(endSpaceIndex,endTimeText.Length-endSpaceIndex);
													}
													endTime = Convert.ToDateTime(startDateText+endTimeText);
													string sDate1 = "";
													string eTime1 = "";
													// Example: STime1 "20150304T093000" and ETime1
													// "20150310T103000" give sDate1 "20150304" and
													// eTime1 "T103000", so ETime1 becomes
													// "20150304T103000". If STime1 has no 'T', sDate1
													// stays empty and only the end's time part remains.
													int tIndex = STime1.IndexOf('T',0);
													if(tIndex != -1)
													{
														sDate1 = STime1.Substring(0,tIndex);
													}

													eTime1 = ETime1;
													tIndex = eTime1.IndexOf('T',0);
													if(tIndex != -1)
													{
														eTime1 = eTime1.Remove(0,tIndex);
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
												// Free text is escaped so commas, semicolons and
												// line breaks in it cannot split or end the property
												// line.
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
												// The organizer value is written without escaping.
												sbBuilder = sbBuilder + "ORGANIZER;CHARSET=UTF-8:"+organizer1;
												sbBuilder = sbBuilder + "\n";
											}
											if(priority1.Length>0)
											{
												sbBuilder = sbBuilder + "PRIORITY:"+priority1;
												sbBuilder = sbBuilder + "\n";
											}
											if(freeBusy1.Length>0)
											{                                                                                        
												// "1" maps to BUSY and "0" to FREE. Any other
												// non-empty value still writes the property name,
												// with an empty value.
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
											if(isPrivate1.Length>0)                                                                  
											{                                                                                        
												// Only the presence of a value is checked, so any
												// non-empty text, whatever it says, marks the event
												// private. The all-day flag below works the same
												// way.
												sbBuilder = sbBuilder + "CLASS:PRIVATE";                                            
												sbBuilder = sbBuilder + "\n";                                                          
											} 
											if(isAllDayEvent1.Length > 0)
											{
												sbBuilder = sbBuilder + "X-DCM-ALLDAY:1";
												sbBuilder = sbBuilder + "\n";
											}

											if(recurrencePatternType1.Length > 0)
											{
												// Parts follow FREQ in a fixed order, for example
												// "RRULE:FREQ=WEEKLY;UNTIL=20151231T000000;INTERVAL=2;COUNT=10".
												sbBuilder = sbBuilder + "RRULE:"+recurrencePatternType1;
												if(CCRECURRENCE_UNTIL.Length>0)
												{
													sbBuilder = sbBuilder + ";UNTIL="+CCRECURRENCE_UNTIL;
												}
												if(CCBYDAY.Length>0)
												{
													sbBuilder = sbBuilder + ";BYDAY="+CCBYDAY;
												}
												if(CCINTERVAL.Length>0)
												{
													sbBuilder = sbBuilder + ";INTERVAL="+CCINTERVAL;
												}
												if(CCBYMONTHDAY.Length>0)
												{
													sbBuilder = sbBuilder + ";BYMONTHDAY="+CCBYMONTHDAY;
												}
												if(CCBYMONTH.Length>0)
												{
													sbBuilder = sbBuilder + ";BYMONTH="+CCBYMONTH;
												}
												if(CCCOUNT.Length>0)
												{
													sbBuilder = sbBuilder + ";COUNT="+CCCOUNT;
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
												// The file is written and closed before
												// Appointment.Load reads it, so the load sees the
												// complete text of this appointment.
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
												// If the StreamWriter constructor threw, sw2 is
												// still null: the retry then throws and is logged
												// under RFS112, and the null-conditional Close does
												// nothing.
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
												MapiCalendar calendarItem = null;
												// The .ics text just written is parsed by
												// Aspose.Email. If it cannot be parsed, the
												// exception is logged under RFS123 and this
												// appointment gets no row.
												Aspose.Email.Calendar.Appointment appointment1 = Appointment.Load(newFilePath);
												if(appointment1 != null)
												{
													// index counts the appointments that loaded.
													index ++;
													if(CCSTART_TIMEZONE.Length > 0)
													{
														try
														{
															int utcStart = CCSTART_TIMEZONE.IndexOf("(UTC",StringComparison.CurrentCulture);
															if(utcStart != -1)
															{
																int utcEnd = CCSTART_TIMEZONE.IndexOf(")",utcStart,StringComparison.CurrentCulture);
																if(utcEnd != -1)
																{
																	// For example, "TZID=\"(UTC+05:30) Chennai\"" gives
																	// "UTC+05:30", then "+05:30". That becomes 5 hours
																	// plus 30 minutes added. "(UTC-08:00)" subtracts 8
																	// hours. "(UTC)" leaves nothing, so no shift is
																	// made.
																	string diffTimeZn = CCSTART_TIMEZONE.Substring(utcStart+1, utcEnd-utcStart-1);
																	diffTimeZn = diffTimeZn.Replace("UTC","");
																	if(diffTimeZn.Length>0)
																	{
																		// A leading '+' moves both times forward. Any other
																		// first character, '-' included, takes the
																		// subtracting branch. An offset without a colon,
																		// such as "+05", splits into one part and leaves the
																		// times unchanged.
																		if(diffTimeZn.IndexOf('+') == 0)
																		{
																			diffTimeZn = diffTimeZn.Replace("+","");
																			string[] timeDiff = System.Text.RegularExpressions.Regex.Split(diffTimeZn,":");
																			if(timeDiff.Length > 1)
																			{
																				int offsetHours = Convert.ToInt16(timeDiff[0]);
																				int offsetMinutes = Convert.ToInt16(timeDiff[1]);
																				DateTime adjustedStart = appointment1.StartDate;
																				DateTime adjustedEnd = appointment1.EndDate;
																				adjustedStart = adjustedStart.AddHours(offsetHours);
																				adjustedStart = adjustedStart.AddMinutes(offsetMinutes);
																				adjustedEnd = adjustedEnd.AddHours(offsetHours);
																				adjustedEnd = adjustedEnd.AddMinutes(offsetMinutes);
																				appointment1.StartDate = adjustedStart;
																				appointment1.EndDate = adjustedEnd;
																			}
																		}
																		else
																		{
																			diffTimeZn = diffTimeZn.Replace("-","");
																			string[] timeDiff = System.Text.RegularExpressions.Regex.Split(diffTimeZn,":");
																			if(timeDiff.Length > 1)
																			{
																				int offsetHours = Convert.ToInt16(timeDiff[0]);
																				int offsetMinutes = Convert.ToInt16(timeDiff[1]);
																				DateTime adjustedStart = appointment1.StartDate;
																				DateTime adjustedEnd = appointment1.EndDate;
																				adjustedStart = adjustedStart.Subtract(TimeSpan.FromHours(offsetHours));
																				adjustedStart = adjustedStart.Subtract(TimeSpan.FromMinutes(offsetMinutes));
																				adjustedEnd = adjustedEnd.Subtract(TimeSpan.FromHours(offsetHours));
																				adjustedEnd = adjustedEnd.Subtract(TimeSpan.FromMinutes(offsetMinutes));
																				appointment1.StartDate = adjustedStart;
																				appointment1.EndDate = adjustedEnd;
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
														// message. If that fails, calendarItem is set to null.
														eMsg.AddAlternateView(appointment1.RequestApointment());
														calendarItem = (MapiCalendar)Aspose.Email.Mapi.MapiMessage.FromMailMessage(eMsg).ToMapiMessageItem();
													}
													catch (Exception ex)
													{
														calendarItem = null;
														string strErr = String.Format("{0} exception caught", ex);
														Log.WriteErrorLog(" "+strErr+" in VC.RFS116");
													}

													// The shifted dates are copied onto the MAPI item.
													// If the conversion above failed, calendarItem is
													// null, so this throws and is logged under RFS117.
													if(CCSTART_TIMEZONE.Length > 0)
													{
														try
														{
															calendarItem.StartDate = appointment1.StartDate;
															calendarItem.EndDate = appointment1.EndDate;
														}
														catch (Exception ex)
														{
															string strErr = String.Format("{0} exception caught", ex);
															Log.WriteErrorLog(" "+strErr+" in VC.RFS117");
														}
													}
													try
													{
														// Each attendee's ToString text serves as both the
														// address and the display name, as a To recipient.
														// If calendarItem is null, the final assignment
														// throws and is logged under RFS118.
														if(appointment1 != null && appointment1.Attendees != null && appointment1.Attendees.Count > 0)
														{
															MapiRecipientCollection mapiRecipColl = new MapiRecipientCollection();
															for(int i=0; i < appointment1.Attendees.Count;i++)
															{
																mapiRecipColl.Add(appointment1.Attendees[i].ToString(),appointment1.Attendees[i].ToString(),MapiRecipientType.MAPI_TO);
															}
															MapiCalendarAttendees attend = new MapiCalendarAttendees();
															attend.AppointmentRecipients = mapiRecipColl;
															attend.ResponseRequested = false;
															calendarItem.Attendees = attend;
														}
													}
													catch (Exception ex)
													{
														string strErr = String.Format("{0} exception caught", ex);
														Log.WriteErrorLog(" "+strErr+" in VC.RFS118");
													}
													// With no organizer the name column gets a single
													// space, while an organizer with no display name
													// gets an empty string.
													var hasAttachment = "false";
													var organizerName = " ";
													if(appointment1.Organizer != null)
													{
														if(appointment1.Organizer.DisplayName!= null && appointment1.Organizer.DisplayName.Length>0)
														{
															organizerName = appointment1.Organizer.DisplayName;
														}
														else
														{
															organizerName ="";
														}

													}
													var attendeesText = "";
													// Attendees.ToString is called without a null check,
													// so a null Attendees throws here, and the catch
													// under RFS123 drops the row.
													if(appointment1.Attendees.ToString() == null || appointment1.Attendees.ToString().Length <= 0)
													{
														attendeesText ="";
													}
													else
													{
														attendeesText = appointment1.Attendees.ToString();
													}
													// The row keeps the Aspose appointment object
													// together with its display strings.
													tableDataSourceObj.TableList.Add (new Table (hasAttachment, organizerName, attendeesText, appointment1.Summary, "", "", 3, null, null, appointment1));
													curMsgCount++;
													// Each added row queues its own refresh and footer
													// update on the main thread, so the table grows
													// while the file is still being read.
													this.BeginInvokeOnMainThread (delegate {
														this.RefreshTable();
													});
													this.BeginInvokeOnMainThread (delegate {
														this.UpdateLoadingCountFooterLabel();
													});
													// The stop request is checked only after a row has
													// been added, so the current appointment is always
													// completed first.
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
									// After any closing tag, strContent starts with "</", so no
									// field takes text until the next element opens.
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
						// Reached only when the loop ends by running out of nodes or by the break
						// above; the early return after stopFlag closes the reader itself.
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
			// Backslashes are escaped first, so the backslashes added for ';', ',' and line breaks
			// are not doubled. "\r\n" is replaced before "\n" so that each CRLF becomes a single
			// "\n"; for example "a;b\r\nc" becomes "a\;b\nc". A lone "\r" is left as it is.
			return text.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
		}

		#endregion

	}
}
