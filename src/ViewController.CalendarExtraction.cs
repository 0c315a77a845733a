using System;
using AppKit;
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Calendar;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections.Generic;

namespace MsgViewer
{
	
    public partial class ViewController : NSViewController
	{
        
        #region Read Calendars
        /// <summary>
        /// Does nothing and leaves msg untouched when strPath names no existing file. Otherwise msg
        /// is replaced once for each appointment that loads, so callers should read it only after
        /// the call returns. The method never throws: every failure is written to the error log and
        /// reading continues or ends quietly.
        /// </summary>
        public void ReadCalendarToMessage(string strPath, ref MailMessage msg)
        {
            try
            {
                // Builds the working folder from the temp directory. A "/" is appended only when
                // the temp path does not already end in one, so the fixed subfolder name is joined
                // with exactly one separator.
                string tempCalendarPath = System.IO.Path.GetTempPath(); //user's temp directory
                if (tempCalendarPath.Substring(tempCalendarPath.Length - 1, 1) != "/")
                {
                    tempCalendarPath += "/";
                }
                tempCalendarPath += "TalsaTix/OLMViewer/";
                try
                {
                    // CreateDirectory does nothing if the folder already exists. A failure here is
                    // only logged, so any later write into the folder fails on its own and is
                    // logged where it happens.
                    System.IO.Directory.CreateDirectory(tempCalendarPath);
                }
                catch (Exception ex)
                {
                    string exstr = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + exstr + " in VC.RC101");
                }
                // Holds the folder path, with its trailing slash, before the file name is added.
                // It is used later to form the numbered per-calendar paths.
                string calendarFolder = tempCalendarPath;

                // One fixed file name serves every appointment in the export. Each write
                // overwrites it before Appointment.Load reads it back.
                tempCalendarPath += "tempCalendarVcf" + ".ics"; //temporary calendar file
                // Removes a file left by an earlier call, so the first load cannot read an event
                // written by an earlier run.
                if (System.IO.File.Exists(tempCalendarPath))
                {
                    System.IO.File.Delete(tempCalendarPath);
                }

                bool FileExist = false;
                // A missing input file skips all parsing. The method then returns with msg
                // unchanged.
                if (System.IO.File.Exists(strPath))
                {
                    FileExist = true;
                }

                if (FileExist)
                {
                    try
                    {
                        // Per-appointment captures. Pairs such as the str-prefixed description and
                        // plain-text description hold the raw text from the XML, and the closing
                        // tag merges them into OPFCalendarEventCopyDescription, which is the value
                        // written to the calendar.
                        string strOPFCalendarEventCopyPlainTextDescription = string.Empty;
                        string strOPFCalendarEventCopyDescription = string.Empty;
                        string OPFCalendarEventCopyDescription = string.Empty;
                        string OPFCalendarEventCopyDescriptionPlain = string.Empty;
                        string OPFCalendarEventCopySummary = string.Empty;
                        string OPFCalendarEventCopyStartTime = string.Empty;
                        string strOPFCalendarEventCopyEndTime = string.Empty;
                        string strOPFCalendarEventCopyDisplayEndTime = string.Empty;
                        string OPFCalendarEventCopyEndTime = string.Empty;
                        string OPFCalendarEventCopyLocation = string.Empty;
                        string strOPFCalendarEventCopyLocation = string.Empty;
                        string strOPFCalendarEventCopyIsAllDayEvent = string.Empty;
                        string strOPFCalendarEventCopyEventType = string.Empty;
                        string strOPFCalendarEventCopyIsPrivate = string.Empty;
                        string OPFCalendarEventCopyIsPrivate = string.Empty;
                        string OPFCalendarEventCopyIsAllDayEvent = string.Empty;
                        string strOPFCalendarEventCopyReminder = string.Empty;
                        string OPFCalendarEventCopyFreeBusyStatus = string.Empty;
                        string strOPFCalendarEventCopyBusyStatus = string.Empty;
                        string strOPFCalendarEventCopyRecurring = string.Empty;
                        string OPFRecurrencePatternType = string.Empty;
                        string strOPFRecurrenceGetOccurenceCount = string.Empty;
                        string OPFRecurrenceGetOccurenceCount = string.Empty;
                        string strOPFRecurrencePatternInterval = string.Empty;
                        string OPFRecurrencePatternInterval = string.Empty;
                        string strOPFRecurrenceGetPatternEndDate = string.Empty;
                        string strOPFRecurrencePatternDayOfMonth = string.Empty;
                        string OPFRecurrencePatternDayOfMonth = string.Empty;
                        string strOPFRecurrencePatternMonth = string.Empty;
                        string OPFRecurrencePatternMonth = string.Empty;
                        string OPFRecurrenceGetPatternEndDate = string.Empty;
                        string OPFCalendarEventCopyStartTimeZone = string.Empty;
                        string OPFCalendarEventCopyTimeZone = string.Empty;
                        string strOPFCalendarEventCopyStatus = string.Empty;
                        string strOPFCalendarEventCopyOriginalLabel = string.Empty;
                        // Each entry in this list becomes one ATTENDEE line, with the same text
                        // used both as CN and as the mailto address.
                        List<string> lstMultipleAttendeesFromRTFBody = new List<string>();
                        string strMultipleAttendeesFromRTFBody = string.Empty;
                        string strMultipleAttendees = string.Empty;
                        
                        using XmlTextReader XTR = new XmlTextReader(strPath);
                        // With no resolver, the reader does not fetch external resources such as a
                        // DTD that the file refers to.
                        XTR.XmlResolver = null;
                        // Holds the most recent start or end tag in the form "<name>" or
                        // "</name>". The Text case compares against this string to decide which
                        // capture receives a text node.
                        string strCurrentXMLTag = string.Empty;
                        string strPreviousXMLTag = string.Empty;
                        bool stopReading = false;
                        // Counts appointments that Appointment.Load returned, and numbers the
                        // per-calendar file path, so the first loaded appointment gives
                        // Calendar_1.ics.
                        int calendarCnt = 0;
                        
                        // A malformed document makes Read throw outside the per-node try. That
                        // exception reaches the RFS126 catch and ends parsing, but appointments
                        // already handled keep their effect on msg.
                        while (XTR.Read())
                        {
                            if (XTR.Name == "appointments")
                            {
                                if (XTR.NodeType == XmlNodeType.Element)
                                {
                                    string strelementCount = XTR.GetAttribute("elementCount");
                                   }
                            }
                            try
                            {
                                try
                                {
                                    // Stops reading at the first node, other than "appointments",
                                    // that XmlTextReader places at column 2. For an element this
                                    // is the column of its name, just after "<", so an element
                                    // whose "<" begins a line ends the loop. The root
                                    // "<appointments>" may sit at the start of a line, but every
                                    // node inside it must be indented to be read.
                                    if (XTR.Name != "appointments")
                                    {
                                        int linePos = XTR.LinePosition;
                                        if (linePos == 2)
                                        {
                                            break;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string exstr = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + exstr + " in VC.RFS102");
                                }
                                if (stopReading == true)
                                {
                                    break;
                                }
                                // Only element, text and end-element nodes are handled.
                                // Whitespace, CDATA, comments and declarations have other node
                                // types and fall through, so they never change strCurrentXMLTag
                                // and are never captured as values.
                                switch (XTR.NodeType)
                                {
                                   
                                    case XmlNodeType.Element:
                                      
                                        // Clearing every capture at each opening appointment keeps
                                        // values from the previous appointment from leaking into
                                        // this one when a tag is absent. An event without a
                                        // location, for example, writes no LOCATION line instead
                                        // of repeating the prior one.
                                        if (XTR.Name == "appointment")
                                        {
                                            OPFCalendarEventCopyDescription = string.Empty;
                                            strOPFCalendarEventCopyDescription = string.Empty;
                                            OPFCalendarEventCopyDescriptionPlain = string.Empty;
                                            strOPFCalendarEventCopyPlainTextDescription = string.Empty;
                                            OPFCalendarEventCopySummary = string.Empty;
                                            OPFCalendarEventCopyStartTime = string.Empty;
                                            strOPFCalendarEventCopyEndTime = string.Empty;
                                            strOPFCalendarEventCopyDisplayEndTime = string.Empty;
                                            OPFCalendarEventCopyEndTime = string.Empty;
                                            OPFCalendarEventCopyLocation = string.Empty;
                                            strOPFCalendarEventCopyLocation = string.Empty;
                                            strOPFCalendarEventCopyIsAllDayEvent = string.Empty;
                                            strOPFCalendarEventCopyEventType = string.Empty;
                                            strOPFCalendarEventCopyIsPrivate = string.Empty;
                                            OPFCalendarEventCopyIsPrivate = string.Empty;
                                            OPFCalendarEventCopyIsAllDayEvent = string.Empty;
                                            strOPFCalendarEventCopyReminder = string.Empty;
                                            strOPFCalendarEventCopyOriginalLabel = string.Empty;
                                            OPFCalendarEventCopyFreeBusyStatus = string.Empty;
                                            
                                            strOPFCalendarEventCopyBusyStatus = string.Empty;
                                            strOPFCalendarEventCopyRecurring = string.Empty;
                                            OPFRecurrencePatternType = string.Empty;
                                            strOPFRecurrenceGetOccurenceCount = string.Empty;
                                            OPFRecurrenceGetOccurenceCount = string.Empty;
                                            strOPFRecurrencePatternInterval = string.Empty;
                                            OPFRecurrencePatternInterval = string.Empty;
                                            strOPFRecurrenceGetPatternEndDate = string.Empty;
                                            strOPFRecurrencePatternDayOfMonth = string.Empty;
                                            OPFRecurrencePatternDayOfMonth = string.Empty;
                                            strOPFRecurrencePatternMonth = string.Empty;
                                            OPFRecurrencePatternMonth = string.Empty;
                                            OPFRecurrenceGetPatternEndDate = string.Empty;
                                            OPFCalendarEventCopyStartTimeZone = string.Empty;
                                            OPFCalendarEventCopyTimeZone = string.Empty;
                                            strOPFCalendarEventCopyStatus = string.Empty;
                                            
                                        }

                                        // Every element, including unknown ones, updates the
                                        // current tag. A text node therefore belongs to the
                                        // nearest preceding tag only, and text inside an
                                        // unrecognized child element is not captured.
                                        strCurrentXMLTag = "<" + XTR.Name + ">";
                                        break;
                                    
                                    // Value gives the text with entities already decoded. If the
                                    // same tag appears twice in one appointment, the later text
                                    // overwrites the earlier.
                                    case XmlNodeType.Text:

                                        if (strCurrentXMLTag == "<OPFCalendarEventCopySummary>")
                                        {
                                            OPFCalendarEventCopySummary = XTR.Value;
                                          }
                                        else if (strCurrentXMLTag == "<OPFCalendarEventCopyStartTime>")
                                        {
                                            OPFCalendarEventCopyStartTime = XTR.Value;
                                        }
                                        else if (strCurrentXMLTag == "<OPFCalendarEventCopyEndTime>")
                                        {
                                            OPFCalendarEventCopyEndTime = XTR.Value;
                                        }
                                        else if (strCurrentXMLTag == "<OPFCalendarEventCopyDescription>")
                                        {
                                            strOPFCalendarEventCopyDescription = XTR.Value;
                                        }
                                        else if (strCurrentXMLTag == "<OPFCalendarEventCopyDescriptionPlain>")
                                        {
                                            strOPFCalendarEventCopyPlainTextDescription = XTR.Value;
                                        }
                                        else if (strCurrentXMLTag == "<OPFCalendarEventCopyTimeZone>")
                                        {
                                            OPFCalendarEventCopyTimeZone = XTR.Value;
                                        }
                                        else if (strCurrentXMLTag == "<OPFCalendarEventGetIsAllDayEvent>")
                                        {
                                          OPFCalendarEventCopyIsAllDayEvent = XTR.Value;
                                        }
                                        else if (strCurrentXMLTag == "<OPFCalendarEventGetIsPrivate>")
                                        {
                                            OPFCalendarEventCopyIsPrivate = XTR.Value;
                                        }
                                        else if (strCurrentXMLTag == "<OPFCalendarEventCopyFreeBusyStatus>")
                                        {
                                            OPFCalendarEventCopyFreeBusyStatus = XTR.Value;
                                        }
                                        else if (strCurrentXMLTag == "<OPFRecurrencePatternType>")
                                        {
                                            OPFRecurrencePatternType = XTR.Value;
                                            
                                        }
                                        else if (strCurrentXMLTag == "<OPFRecurrenceGetOccurenceCount>")
                                        {
                                            OPFRecurrenceGetOccurenceCount = XTR.Value;
                                        }
                                        else if (strCurrentXMLTag == "<OPFRecurrencePatternInterval>")
                                        {
                                            OPFRecurrencePatternInterval = (XTR.Value);
                                        }
                                        else if (strCurrentXMLTag == "<OPFRecurrencePatternDayOfMonth>")
                                        {
                                            OPFRecurrencePatternDayOfMonth = XTR.Value;
                                        }
                                        else if (strCurrentXMLTag == "<OPFRecurrencePatternMonth>")
                                        {
                                            OPFRecurrencePatternMonth = (XTR.Value);
                                        }
                                        else if (strCurrentXMLTag == "<OPFCalendarEventCopyStartTimeZone>")
                                        {
                                            OPFCalendarEventCopyStartTimeZone = XTR.Value;
                                        }
                                        else if (strCurrentXMLTag == "<OPFCalendarEventCopyLocation>")
                                        {
                                            OPFCalendarEventCopyLocation = XTR.Value;
                                        }
                                        else if (strCurrentXMLTag == "<OPFRecurrenceGetPatternEndDate>")
                                        {
                                            OPFRecurrenceGetPatternEndDate = XTR.Value;
                                        }
                                        break;
                                    
                                    // Only a closing "appointment" tag produces output. Every
                                    // other end tag just records itself so that text after it is
                                    // not credited to the closed element.
                                    case XmlNodeType.EndElement:
                                        
                                        try
                                        {
                                            if (XTR.Name == "appointment")
                                            {
                                                DateTime StartDate;
                                                DateTime EndDate;

                                                // An occurrence count written exactly as "1E0" is
                                                // cleared, so no COUNT part is emitted. Any other
                                                // spelling, such as "1", passes through unchanged.
                                                if (OPFRecurrenceGetOccurenceCount == "1E0")
                                                {
                                                    OPFRecurrenceGetOccurenceCount = "";
                                                }
                                        
                                                // The rich description takes precedence over the
                                                // plain-text one. When both are empty, the
                                                // description stays empty from the reset and no
                                                // DESCRIPTION line is written.
                                                if (strOPFCalendarEventCopyDescription.Length > 0)
                                                {
                                                    OPFCalendarEventCopyDescription = strOPFCalendarEventCopyDescription;
                                                }
                                                else if (strOPFCalendarEventCopyPlainTextDescription.Length > 0)
                                                {
                                                    OPFCalendarEventCopyDescription = strOPFCalendarEventCopyPlainTextDescription;
                                                }
                                       
                                                // Maps the export's pattern names to iCalendar FREQ
                                                // values, and both yearly kinds and both monthly
                                                // kinds collapse to one frequency each. A non-empty
                                                // name that matches none of these is kept as is and
                                                // written verbatim after "RRULE:". An empty value
                                                // marks the event as non-recurring throughout the
                                                // rest of this block.
                                                if (OPFRecurrencePatternType == "OPFRecurrencePatternAbsoluteYearly")
                                                {
                                                    OPFRecurrencePatternType = "FREQ=YEARLY";
                                                }
                                                else if (OPFRecurrencePatternType == "OPFRecurrencePatternRelativeYearly")
                                                {
                                                    OPFRecurrencePatternType = "FREQ=YEARLY";
                                                }
                                                else if (OPFRecurrencePatternType == "OPFRecurrencePatternRelativeMonthly" || OPFRecurrencePatternType == "OPFRecurrencePatternAbsoluteMonthly")
                                                {
                                                    OPFRecurrencePatternType = "FREQ=MONTHLY";
                                                }
                                                else if (OPFRecurrencePatternType == "OPFRecurrencePatternWeekly")
                                                {
                                                    OPFRecurrencePatternType = "FREQ=WEEKLY";
                                                }
                                                else if (OPFRecurrencePatternType == "OPFRecurrencePatternDaily")
                                                {
                                                    OPFRecurrencePatternType = "FREQ=DAILY";
                                                }

                                                // The event's own time zone wins, and the start time
                                                // zone is used only when that is empty. Both get the
                                                // "TZID=" prefix so they can follow "DTSTART;"
                                                // directly, with the name quoted, since it may hold a
                                                // colon, as in "(UTC+05:30) Chennai".
                                                if (OPFCalendarEventCopyTimeZone.Length > 0)
                                                {
                                                    OPFCalendarEventCopyTimeZone = "TZID=\"" + OPFCalendarEventCopyTimeZone + "\"";
                                                }
                                                else if (OPFCalendarEventCopyStartTimeZone.Length > 0)
                                                {
                                                    OPFCalendarEventCopyStartTimeZone = "TZID=\"" + OPFCalendarEventCopyStartTimeZone + "\"";
                                                }
                                                // Turns an ISO-style timestamp into the compact
                                                // iCalendar form. For example, "2016-03-04T09:30:00"
                                                // becomes "20160304T093000", while any other
                                                // characters, such as a trailing "Z", are kept.
                                                if (OPFCalendarEventCopyStartTime.Length > 0)
                                                {
                                                    OPFCalendarEventCopyStartTime = OPFCalendarEventCopyStartTime.Replace("-", "");
                                                    OPFCalendarEventCopyStartTime = OPFCalendarEventCopyStartTime.Replace(":", "");
                                                }
                                                if (OPFCalendarEventCopyEndTime.Length > 0)
                                                {
                                                    OPFCalendarEventCopyEndTime = OPFCalendarEventCopyEndTime.Replace("-", "");
                                                    OPFCalendarEventCopyEndTime = OPFCalendarEventCopyEndTime.Replace(":", "");
                                                }

                                                StartDate = DateTime.Today;
                                                EndDate = DateTime.Today;

                                                string strBusyStatus = string.Empty;
                                                string strdigitreplace;

                                                // Copies the normalized values into short local
                                                // names for the writer below. Because strings are
                                                // immutable, later reassignment of EndTime does not
                                                // change OPFCalendarEventCopyEndTime.
                                                string StartTime = OPFCalendarEventCopyStartTime;
                                                string EndTime = OPFCalendarEventCopyEndTime;
                                                string Subject = OPFCalendarEventCopySummary;
                                                string Description = OPFCalendarEventCopyDescription;
                                                string Location = OPFCalendarEventCopyLocation;
                                                string Organizer = strOPFCalendarEventCopyOriginalLabel;
                                                string Reminder = strOPFCalendarEventCopyReminder;
                                                string Priority = strOPFCalendarEventCopyStatus;
                                                string Busy = OPFCalendarEventCopyFreeBusyStatus;
                                                string Privatecal = OPFCalendarEventCopyIsPrivate;
                                                string AllDayEvent = OPFCalendarEventCopyIsAllDayEvent;
                                                string Timezone = OPFCalendarEventCopyTimeZone;
                                                
                                                string type = OPFRecurrencePatternType;
                                                
                                                // The recurrence end date gets the same dash and
                                                // colon stripping as the start and end times, ready
                                                // for the UNTIL part.
                                                string strUntilDate = OPFRecurrenceGetPatternEndDate.Replace("-", "").Replace(":", "");
                                                string strByDay = string.Empty;

                                                // This is the same list object as the attendee list
                                                // declared above, not a copy.
                                                List<string> tempMailIDs = lstMultipleAttendeesFromRTFBody;
                                                
                                                // Falls back to the start time zone when the event's
                                                // own zone is empty. Since only one of the two was
                                                // given the TZID prefix above, Timezone carries the
                                                // prefix whenever either zone was present.
                                                if (Timezone == "" & OPFCalendarEventCopyStartTimeZone.Length > 0)
                                                {
                                                    Timezone = OPFCalendarEventCopyStartTimeZone;
                                                }
                                                
                                                string strCalContents;
                                                // Lines are built by string concatenation and end
                                                // with Environment.NewLine, which is "\n" on macOS.
                                                strCalContents = "BEGIN:VCALENDAR";
                                                strCalContents += System.Environment.NewLine;
                                                strCalContents += "VERSION:2.0";
                                                strCalContents += System.Environment.NewLine;

                                                bool isTimeZone = false;
                                                try
                                                {
                                                    // IndexOf with a start of 0 and a count of 4 throws
                                                    // when Timezone is shorter than four characters,
                                                    // including when it is empty. That exception is
                                                    // logged under RFS109 and isTimeZone stays false, so
                                                    // appointments without a zone log this entry every
                                                    // time.
                                                    if (Timezone.IndexOf("TZID", 0, 4, StringComparison.CurrentCultureIgnoreCase) == 0)
                                                    {
                                                        isTimeZone = true;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string exstr = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + exstr + " in VC.RFS109");
                                                }

                                                strCalContents += "BEGIN:VEVENT";
                                                strCalContents += System.Environment.NewLine;

                                                // Writes one ATTENDEE line per list entry, in list
                                                // order. An empty list writes none.
                                                for (int attendeeIndex = 0; attendeeIndex < tempMailIDs.Count; attendeeIndex++)
                                                {
                                                    strCalContents += "ATTENDEE;CN=";
                                                    strCalContents += tempMailIDs[attendeeIndex];
                                                    strCalContents += ";RSVP=TRUE:mailto:";
                                                    strCalContents += tempMailIDs[attendeeIndex];
                                                    strCalContents += System.Environment.NewLine;
                                                }

                                                if (StartTime.Length > 0)
                                                {
                                                    // With a zone the line reads e.g.
                                                    // "DTSTART;TZID=\"X\":20160304T093000", and without one
                                                    // "DTSTART:20160304T093000".
                                                    if (Timezone.Length > 0)
                                                    {
                                                        strCalContents += "DTSTART;";
                                                        strCalContents += Timezone;
                                                        strCalContents += ":";
                                                        strCalContents += StartTime;
                                                    }
                                                    else
                                                    {
                                                        strCalContents += "DTSTART:";
                                                        strCalContents += StartTime;
                                                    }
                                                    strCalContents += System.Environment.NewLine;
                                                }
                                                if (EndTime.Length > 0)
                                                {
                                                    // For a recurring event, the end keeps its own time
                                                    // but takes the start's date. StartTime
                                                    // "20160304T093000" with EndTime "20160311T103000"
                                                    // gives DTEND "20160304T103000".
                                                    if (type.Length > 0)
                                                    {
                                                        // Rebuilds EndDate from the date text of StartDate
                                                        // and the time text of EndDate, split at the first
                                                        // space of the current culture's default format.
                                                        // With both values set to today at midnight,
                                                        // "04/03/2016 00:00:00" gives "04/03/2016" plus "
                                                        // 00:00:00", which is parsed back with the current
                                                        // culture.
                                                        string startDateText = StartDate.ToString();
                                                        int index1 = startDateText.IndexOf(' ', 0);
                                                        if (index1 != -1)
                                                        {
                                                            startDateText = startDateText.Substring(0, index1);
                                                        }
                                                        string endTimeText = EndDate.ToString();
                                                        index1 = endTimeText.IndexOf(' ', 0);
                                                        if (index1 != -1)
                                                        {
                                                            endTimeText = endTimeText.Substring(index1, endTimeText.Length - index1);
                                                        }
                                                        EndDate = Convert.ToDateTime(startDateText + endTimeText);

                                                        string startDatePart = "";
                                                        string endTimePart = "";
                                                        {
                                                            // If StartTime has no "T", startDatePart stays empty
                                                            // and DTEND gets only EndTime's "T" part, such as
                                                            // "T103000". If EndTime has no "T", the whole
                                                            // EndTime is appended after the start date.
                                                            int index = StartTime.IndexOf('T', 0);
                                                            if (index != -1)
                                                            {
                                                                startDatePart = StartTime.Substring(0, index);
                                                            }
                                                            {
                                                                endTimePart = EndTime;
                                                                {
                                                                    index = endTimePart.IndexOf('T', 0);
                                                                    if (index != -1)
                                                                    {
                                                                        endTimePart = endTimePart.Remove(0, index);
                                                                    }
                                                                }
                                                                EndTime = startDatePart + endTimePart;
                                                            }
                                                        }

                                                    }
                                                    
                                                    
                                                    
                                                    // DTEND uses the same zone text as DTSTART, so a
                                                    // zoned start always pairs with a zoned end.
                                                    if (Timezone.Length > 0)
                                                    {
                                                        strCalContents += "DTEND;";
                                                        strCalContents += Timezone;
                                                        strCalContents += ":";
                                                        strCalContents += EndTime;
                                                    }
                                                    else
                                                    {
                                                        strCalContents += "DTEND:";
                                                        strCalContents += EndTime;
                                                    }
                                                    strCalContents += System.Environment.NewLine;
                                                }
                                                // Summary, description and location go through
                                                // EscapeCalendarText before being written. Organizer
                                                // and priority are written as captured, without that
                                                // call.
                                                if (Subject.Length > 0)
                                                {
                                                    strCalContents += "SUMMARY;CHARSET=UTF-8:";
                                                    strCalContents += EscapeCalendarText(Subject);
                                                    strCalContents += System.Environment.NewLine;
                                                }
                                                if (Description.Length > 0)
                                                {
                                                    strCalContents += "DESCRIPTION;CHARSET=UTF-8:";
                                                    strCalContents += EscapeCalendarText(Description);
                                                    strCalContents += System.Environment.NewLine;

                                                }
                                                if (Location.Length > 0)
                                                {
                                                    strCalContents += "LOCATION;CHARSET=UTF-8:";
                                                    strCalContents += EscapeCalendarText(Location);
                                                    strCalContents += System.Environment.NewLine;
                                                }
                                                if (Organizer.Length > 0)
                                                {
                                                    strCalContents += "ORGANIZER;CHARSET=UTF-8:";
                                                    strCalContents += Organizer;
                                                    strCalContents += System.Environment.NewLine;
                                                }
                                                if (Priority.Length > 0)
                                                {
                                                    strCalContents += "PRIORITY:";
                                                    strCalContents += Priority;
                                                    strCalContents += System.Environment.NewLine;
                                                }
                                                // A value of "1" writes BUSY and "0" writes FREE.
                                                // Any other non-empty value still writes the
                                                // property name, but with an empty value.
                                                if (Busy.Length > 0)
                                                {
                                                    strCalContents += "X-MICROSOFT-CDO-INTENDEDSTATUS:";
                                                    if (Busy == "1")
                                                    {
                                                        strCalContents += "BUSY";
                                                    }
                                                    else if (Busy == "0")
                                                    {
                                                        strCalContents += "FREE";
                                                    }
                                                    strCalContents += System.Environment.NewLine;
                                                }
                                                // The test is only for non-empty text, so any
                                                // captured private value, even "0", writes
                                                // CLASS:PRIVATE.
                                                if (Privatecal.Length > 0)
                                                {
                                                    strCalContents += "CLASS:PRIVATE";
                                                    strCalContents += System.Environment.NewLine;
                                                    
                                                }
                                                // As with the private flag, any non-empty all-day
                                                // value writes X-DCM-ALLDAY:1, whatever its text.
                                                if (AllDayEvent.Length > 0)
                                                {
                                                    strCalContents += "X-DCM-ALLDAY:1";
                                                    strCalContents += System.Environment.NewLine;
                                                }
                                                // Parts are appended in a fixed order: FREQ, UNTIL,
                                                // BYDAY, INTERVAL, BYMONTHDAY, BYMONTH, COUNT, with
                                                // each optional part omitted when empty. A weekly
                                                // pattern with end date "20161231T000000" and
                                                // interval "2" gives
                                                // "RRULE:FREQ=WEEKLY;UNTIL=20161231T000000;INTERVAL=2".
                                                // UNTIL and COUNT are both written when both were
                                                // captured.
                                                if (type.Length > 0) //Recurring
                                                {
                                                    string recurrenceRule = string.Empty;
                                                    strCalContents += "RRULE:";
                                                    strCalContents += type;
                                                    recurrenceRule += type;
                                                    if (strUntilDate.Length > 0)
                                                    {
                                                        strCalContents += ";UNTIL=";
                                                        strCalContents += strUntilDate;
                                                        recurrenceRule += ";UNTIL=";
                                                        recurrenceRule += strUntilDate;
                                                    }
                                                    if (strByDay.Length > 0)
                                                    {
                                                        strCalContents += ";BYDAY=";
                                                        strCalContents += strByDay;
                                                        recurrenceRule += ";BYDAY=";
                                                        recurrenceRule += strByDay;
                                                    }
                                                    if (OPFRecurrencePatternInterval.Length > 0)
                                                    {
                                                        strCalContents += ";INTERVAL=";
                                                        strCalContents += OPFRecurrencePatternInterval;
                                                        recurrenceRule += ";INTERVAL=";
                                                        recurrenceRule += OPFRecurrencePatternInterval;
                                                    }

                                                    if (OPFRecurrencePatternDayOfMonth.Length > 0)
                                                    {
                                                        strCalContents += ";BYMONTHDAY=";
                                                        strCalContents += OPFRecurrencePatternDayOfMonth;
                                                        recurrenceRule += ";BYMONTHDAY=";
                                                        recurrenceRule += OPFRecurrencePatternDayOfMonth; ;
                                                    }
                                                    if (OPFRecurrencePatternMonth.Length > 0)
                                                    {
                                                        strCalContents += ";BYMONTH=";
                                                        strCalContents += OPFRecurrencePatternMonth;
                                                        recurrenceRule += ";BYMONTH=";
                                                        recurrenceRule += OPFRecurrencePatternMonth;
                                                    }

                                                    if (OPFRecurrenceGetOccurenceCount.Length > 0)
                                                    {
                                                        strCalContents += ";COUNT=";
                                                        strCalContents += OPFRecurrenceGetOccurenceCount;
                                                        recurrenceRule += ";COUNT=";
                                                        recurrenceRule += OPFRecurrenceGetOccurenceCount;
                                                    }
                                                    strCalContents += System.Environment.NewLine;
     
                                                }
                                                strCalContents += "END:VEVENT";
                                                strCalContents += System.Environment.NewLine;
                                                strCalContents += "END:VCALENDAR";
                                                strCalContents += System.Environment.NewLine;
                                                StreamWriter file = null;
                                                try
                                                {
                                                    // The constructor opens the path for overwriting, so
                                                    // each appointment replaces the previous content.
                                                    // One extra "\n" follows the calendar text.
                                                    file = new StreamWriter(tempCalendarPath);
                                                    if (file != null)
                                                    {
                                                        file.Write(strCalContents);
                                                        file.Write("\n");
                                                        file.Close();
                                                    }
                                                }

                                                catch (Exception ex)
                                                {
                                                    // After logging, the catch tries the write once more
                                                    // on whatever writer was opened, logs a second
                                                    // failure under RFS112, and closes the writer with a
                                                    // null-conditional call.
                                                    string exstr = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + exstr + " in VC.RFS111");
                                                    try
                                                    {
                                                        file.Write(strCalContents);
                                                        file.Write("\n");
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        string exstr1 = string.Format("{0} exception caught", ex1);
                                                        Log.WriteErrorLog(" " + exstr1 + " in VC.RFS112");
                                                    }
                                                    file?.Close();


                                                }

                                                try
                                                {
                                                    Aspose.Email.Mapi.MapiCalendar calendarItem = null;
                                                    // Appointment.Load parses the file just written. A
                                                    // null result skips this appointment entirely:
                                                    // calendarCnt, msg and curMsgCount are all left
                                                    // alone.
                                                    Aspose.Email.Calendar.Appointment appointment = Aspose.Email.Calendar.Appointment.Load(tempCalendarPath);
                                                    if (appointment != null)
                                                    {
                                                        calendarCnt++;
                                                        // Shifts the loaded start and end by the offset in
                                                        // the start time zone's name, even when the event's
                                                        // own zone was used for DTSTART. A name possibly
                                                        // prefixed with TZID still contains "(UTC", so the
                                                        // search works either way.
                                                        if (OPFCalendarEventCopyStartTimeZone.Length > 0)
                                                        {
                                                            try
                                                            {
                                                                // The offset is the text between "(" and the next
                                                                // ")" with "UTC" removed. "(UTC+05:30) Chennai"
                                                                // gives "+05:30", and "(UTC) Dublin" gives an empty
                                                                // string, which skips the shift.
                                                                int indexstart = OPFCalendarEventCopyStartTimeZone.IndexOf("(UTC", StringComparison.CurrentCulture);
                                                                if (indexstart != -1)
                                                                {
                                                                    int indexend = OPFCalendarEventCopyStartTimeZone.IndexOf(")", indexstart, StringComparison.CurrentCulture);
                                                                    if (indexend != -1)
                                                                    {
                                                                        string utcOffset;
                                                                        utcOffset = OPFCalendarEventCopyStartTimeZone.Substring(indexstart + 1, indexend - indexstart - 1);
                                                                        utcOffset = utcOffset.Replace("UTC", "");
                                                                        if (utcOffset.Length > 0)
                                                                        {
                                                                            // A leading "+" adds the offset. "+05:30" splits
                                                                            // into "05" and "30", which moves 09:00 to 14:30.
                                                                            // Text without a colon is left unshifted.
                                                                            if (utcOffset.IndexOf('+') == 0)
                                                                            {
                                                                                utcOffset = utcOffset.Replace("+", "");
                                                                                string[] arrSplit = Regex.Split(utcOffset, ":");
                                                                                if (arrSplit.Length > 1)
                                                                                {
                                                                                    int Hours = Convert.ToInt16(arrSplit[0]);
                                                                                    int Minutes = Convert.ToInt16(arrSplit[1]);
                                                                                    DateTime StartDateTemp = appointment.StartDate;
                                                                                    DateTime EndDateTemp = appointment.EndDate;
                                                                                    StartDateTemp = StartDateTemp.AddHours(Hours);
                                                                                    StartDateTemp = StartDateTemp.AddMinutes(Minutes);
                                                                                    EndDateTemp = EndDateTemp.AddHours(Hours);
                                                                                    EndDateTemp = EndDateTemp.AddMinutes(Minutes);
                                                                                    appointment.StartDate = StartDateTemp;
                                                                                    appointment.EndDate = EndDateTemp;
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // Any offset that does not start with "+" has its
                                                                                // dashes removed and is subtracted, so "-08:00"
                                                                                // moves 09:00 back to 01:00. A non-numeric part
                                                                                // makes Convert.ToInt16 throw; that is logged under
                                                                                // RFS115 and the dates stay unshifted.
                                                                                utcOffset = utcOffset.Replace("-", "");
                                                                                string[] arrSplit = Regex.Split(utcOffset, ":");
                                                                                if (arrSplit.Length > 1)
                                                                                {
                                                                                    int Hours = Convert.ToInt16(arrSplit[0]);
                                                                                    int Minutes = Convert.ToInt16(arrSplit[1]);
                                                                                    DateTime StartDateTemp = appointment.StartDate;
                                                                                    DateTime EndDateTemp = appointment.EndDate; ;
                                                                                    StartDateTemp = StartDateTemp.Subtract(new TimeSpan(Hours, 0, 0));
                                                                                    StartDateTemp = StartDateTemp.Subtract(new TimeSpan(0, Minutes, 0));
                                                                                    EndDateTemp = EndDateTemp.Subtract(new TimeSpan(Hours, 0, 0));
                                                                                    EndDateTemp = EndDateTemp.Subtract(new TimeSpan(0, Minutes, 0));
                                                                                    appointment.StartDate = StartDateTemp;
                                                                                    appointment.EndDate = EndDateTemp;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            } catch (Exception ex)
                                                            {
                                                                string exstr = string.Format("{0} exception caught", ex);
                                                                Log.WriteErrorLog(" " + exstr + " in VC.RFS115");
                                                            }
                                                        }
                                                       
                                                        // A new MailMessage replaces whatever msg held,
                                                        // discarding the message built for the previous
                                                        // appointment.
                                                        msg = new MailMessage();

                                                        try
                                                        {
                                                            // The appointment goes in as an alternate view, and
                                                            // the message is then converted into a MAPI item and
                                                            // cast to MapiCalendar. If the conversion or the
                                                            // cast throws, calendarItem stays null, but msg
                                                            // keeps the alternate view if it was already added.
                                                            msg.AddAlternateView(appointment.RequestApointment());
                                                            calendarItem = (MapiCalendar)Aspose.Email.Mapi.MapiMessage.FromMailMessage(msg).ToMapiMessageItem();
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            calendarItem = null;
                                                            string exstr = string.Format("{0} exception caught", ex);
                                                            Log.WriteErrorLog(" " + exstr + " in VC.RFS116");
                                                        }
                                                        
                                                        // Copies the shifted times onto the MAPI item, since
                                                        // its dates came from the converted message. If
                                                        // calendarItem is null, the access throws and is
                                                        // logged under RFS117.
                                                        if (OPFCalendarEventCopyStartTimeZone.Length > 0)
                                                        {
                                                            try
                                                            {
                                                                calendarItem.StartDate = appointment.StartDate;
                                                                calendarItem.EndDate = appointment.EndDate;
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string exstr = string.Format("{0} exception caught", ex);
                                                                Log.WriteErrorLog(" " + exstr + " in VC.RFS117");
                                                            }
                                                        }

                                                        try
                                                        {
                                                            // Rebuilds the MAPI attendee list from the loaded
                                                            // appointment. Each attendee's ToString text serves
                                                            // as both display name and address, every attendee
                                                            // becomes a TO recipient, and responses are marked
                                                            // as not requested.
                                                            if ((appointment != null) && (appointment.Attendees != null) && (appointment.Attendees.Count > 0))
                                                            {
                                                                Aspose.Email.Mapi.MapiRecipientCollection collAttendees = new Aspose.Email.Mapi.MapiRecipientCollection();
                                                                for (int attendeeIdx = 0; attendeeIdx < appointment.Attendees.Count; attendeeIdx++)
                                                                {
                                                                    collAttendees.Add((appointment.Attendees[attendeeIdx]).ToString(), (appointment.Attendees[attendeeIdx]).ToString(), Aspose.Email.Mapi.MapiRecipientType.MAPI_TO);
                                                                }
                                                                Aspose.Email.Mapi.MapiCalendarAttendees mcCalendarAttendees = new Aspose.Email.Mapi.MapiCalendarAttendees();
                                                                mcCalendarAttendees.AppointmentRecipients = collAttendees;
                                                                mcCalendarAttendees.ResponseRequested = false ;
                                                                calendarItem.Attendees = mcCalendarAttendees;
                                                            }
                                                        }

                                                        catch (Exception ex)
                                                        {
                                                            string exstr = string.Format("{0} exception caught", ex);
                                                            Log.WriteErrorLog(" " + exstr + " in VC.RFS118");
                                                        }
                                                        if (appointment.Organizer != null)
                                                        {
                                                            if (appointment.Organizer.DisplayName != null)
                                                            {
                                                                if (appointment.Organizer.DisplayName.Length > 0)
                                                                {
                                                                    string strOrganizer = appointment.Organizer.DisplayName;
                                                                }
                                                            }
                                                        }
                                                        if (appointment.Attendees.ToString() != null)
                                                        {
                                                            if (appointment.Attendees.ToString().Length > 0)
                                                            {
                                                                string strAttendees = appointment.Attendees.ToString();
                                                            }
                                                        }
                                                        // Incremented once for each appointment that loaded
                                                        // and got this far. The earlier organizer and
                                                        // attendee checks run outside a local try, so an
                                                        // exception there skips this increment and is logged
                                                        // under RFS123.
                                                        curMsgCount++;
                                                        if (calendarItem != null)
                                                        {
                                                            try
                                                            {
                                                                string tt = string.Empty;
                                                                
                                                                // Forms numbered per-calendar paths in the working
                                                                // folder, such as Calendar_3.ics for the third
                                                                // loaded appointment. A combined path named
                                                                // AllCalendars.ics is formed alongside it.
                                                                string tempAppCalendarPath = calendarFolder + "/" + "Calendar_" + calendarCnt.ToString() + ".ics";

                                                                string tempAllCalendarPath = string.Empty;

                                                                tempAllCalendarPath = calendarFolder + "/" + "AllCalendars" + ".ics";
                                                               
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string exstr = string.Format("{0} exception caught", ex);
                                                                Log.WriteErrorLog(" " + exstr + " in VC.RFS122");
                                                            }
                                                        }
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    string exstr = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + exstr + " in VC.RFS123");
                                                }

                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string exstr = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + exstr + " in VC.RFS124");
                                        }
                                        // Recording the closing tag means text that follows it is
                                        // compared against "</name>". No capture matches that
                                        // form, so such text is ignored.
                                        strCurrentXMLTag = "</" + XTR.Name + ">";
                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception while handling one node is logged and the loop
                                // moves on to the next Read. Reading the rest of the export is not
                                // abandoned.
                                string exstr = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + exstr + " in VC.RFS125");
                            }
                        }

                        // Closes the reader explicitly. The using declaration also disposes it
                        // when the enclosing try block ends, including on an exception.
                        XTR.Close();
                    }
                    catch (Exception ex)
                    {
                        string exstr = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + exstr + " in VC.RFS126");
                    }
                }
            }
            catch (Exception ex)
            {
                // The outermost catch covers the temp-folder setup, so a failure there is logged
                // and the method returns with msg unchanged.
                string exstr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + exstr + " in VC.RFS127");
            }

		 }
        #endregion Read Calendars
	}
}
