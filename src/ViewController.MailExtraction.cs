/*
 * Turns an XML export of one mail item into an Aspose MailMessage, and also holds small table and
 * dialog helpers for the controller. ReadXMLFileToMessage walks the XML node by node and remembers
 * the last tag it saw, so that text and child markup go to the right field. It collects addresses,
 * attachment names, content IDs and URLs in local strings and lists. After that pass it fills the
 * message's headers, body, date and attachments, copying attachment files out of a folder beside
 * the XML file. The table helpers work on RPaneTable and tableDataSourceObj, and ShowExitDlg opens
 * a window from the main storyboard. Errors are caught close to where they occur and logged with a
 * short location tag, so most failures lose only the field involved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aspose.Email;
using AppKit;
using Foundation;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using ObjCRuntime;
using System.Xml;
using System.Security.Cryptography;

namespace MsgViewer
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Reads the XML file at strPath into mailMsg and returns 0. It returns 1 or 2 early when
        /// the reader meets a contacts or appointments element at line position 2, before any
        /// message field is set. mailMsg is written to directly, so it must not be null. Attachment
        /// files are looked up in a fixed subfolder of strPath's directory.
        /// </summary>
        int ReadXMLFileToMessage(string strPath, ref MailMessage mailMsg)
        {
            // When true, the sent time is used for the message date ahead of the received time.
            // Here it starts false.
            bool bWriteTime = false;
            // Each of these strings holds raw text gathered during the XML pass. It stays empty
            // when its tag is absent, and later steps check Length before using it.
            string subject = string.Empty;
            string strTo = string.Empty;
            string strFrom = string.Empty;
            string strCC = string.Empty;
            string strBCC = string.Empty;
            string strSender = string.Empty;
            string strLastModified = string.Empty;
            string strBody = string.Empty;
            string strReceived = string.Empty;
            string strSent = string.Empty;
            // Only its first character is read later: '1' selects an HTML body, anything else a
            // plain one.
            string strHasHTML = string.Empty;
            string strIsRead = string.Empty;
            // These lists are indexed together, one slot per attachment. contentIDs is padded with
            // empty strings so that index i matches fileNames[i]. fileURLs is filled separately
            // and read by the same index later.
            List<string> contentIDs = new List<string>();
            List<string> fileNames = new List<string>();
            List<string> fileURLs = new List<string>();

            using XmlTextReader reader = new XmlTextReader(strPath);
            // A null resolver stops the reader from resolving external DTDs or entities named in
            // the file.
            reader.XmlResolver = null;
            // Holds the last start or end tag as "<name>" or "</name>". Child markup and text
            // nodes are routed by comparing against it, so it must be updated on every element and
            // end element.
            string strPreviousElement = string.Empty;
            string strWholeFile = string.Empty;

            // The do/while runs the body once before the first Read, when the reader is on no node
            // and nothing matches. After that it runs once per node until Read returns false at
            // the end of the file.
            do
            {
                try
                {
                    try
                    {
                        // A contacts or appointments element at line position 2 means the file
                        // holds no message. The method stops with 1 or 2 and leaves mailMsg
                        // untouched.
                        if (reader.Name == "contacts" && reader.LinePosition == 2)
                        {
                            reader.Close();
                            return 1;
                        }

                        if (reader.Name == "appointments" && reader.LinePosition == 2)
                        {

                            reader.Close();
                            return 2;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Every catch in this file logs the exception with a short tag for its
                        // location, so each log line can be traced to the step that failed.
                        string strErrMessage = String.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF01");
                    }


                    // Element nodes pick up address and attachment lists and update the tag
                    // memory. Text nodes fill single-value fields. End elements only update the
                    // tag memory.
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:

                            #region TO

                            // The previous node was the To list's start tag, so the reader now
                            // sits on that list's first child. ReadOuterXml returns the child's
                            // whole markup and moves past it. The loop ends when ReadOuterXml
                            // returns an empty string, which happens once the reader is on a node
                            // that is neither an element nor an attribute, such as whitespace or
                            // the closing tag.
                            if (strPreviousElement == "<OPFMessageCopyToAddresses>")
                            {
                                // Cleared at once so the BCC, CC, From and attachment checks below
                                // cannot also match this node.
                                strPreviousElement = String.Empty;
                                while (true)
                                {
                                    try
                                    {
                                        string xmlstring = reader.ReadOuterXml();
                                        if (xmlstring.Length == 0)
                                            break;

                                        // Only markup that starts with an emailAddress element is
                                        // parsed. Any other child read here is dropped.
                                        if (xmlstring.IndexOf("<emailAddress", 0, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            try
                                            {
                                                string fulltagTo = string.Empty;
                                                string rest = xmlstring;
                                                string dispName;

                                                // Reads the attributes by plain string search rather
                                                // than through the XML API. Each pass takes the text
                                                // from the Address attribute up to the Type
                                                // attribute, so it expects Address first, an
                                                // optional Name in between, and Type after. An
                                                // address or name outside that span is not picked
                                                // up.
                                                while (true)
                                                {
                                                    // Both searches ignore case and look from the start
                                                    // of rest, which shrinks after each address is
                                                    // handled.
                                                    int ixAddress = rest.IndexOf("OPFContactEmailAddressAddress", 0, StringComparison.OrdinalIgnoreCase);
                                                    int ixType = rest.IndexOf("OPFContactEmailAddressType", 0, StringComparison.OrdinalIgnoreCase);
                                                    if (ixAddress == -1 || ixType == -1)
                                                        break;

                                                    dispName = "";
                                                    // Example: for `OPFContactEmailAddressAddress="x"
                                                    // OPFContactEmailAddressName="Ann"
                                                    // OPFContactEmailAddressType=...` the segment is
                                                    // `OPFContactEmailAddressAddress="x"
                                                    // OPFContactEmailAddressName="Ann" `, which yields
                                                    // dispName `Ann` and address `x`.
                                                    fulltagTo = rest.Substring(ixAddress, ixType - ixAddress);

                                                    int ixName = fulltagTo.IndexOf("OPFContactEmailAddressName", 0, StringComparison.OrdinalIgnoreCase);
                                                    if (ixName != -1)
                                                    {
                                                        // The name runs from its attribute name to the end
                                                        // of the segment. Trimming removes one leading
                                                        // quote, then one trailing space, then one trailing
                                                        // quote, in that order, so `"Ann" ` becomes `Ann`.
                                                        dispName = fulltagTo.Substring(ixName, fulltagTo.Length - ixName);
                                                        dispName = dispName.Replace("OPFContactEmailAddressName=", "");
                                                        if (dispName[0] == '\"')
                                                            dispName = dispName.Remove(0, 1);
                                                        if (dispName[dispName.Length - 1] == ' ')
                                                            dispName = dispName.Remove(dispName.Length - 1, 1);
                                                        if (dispName[dispName.Length - 1] == '\"')
                                                            dispName = dispName.Remove(dispName.Length - 1, 1);

                                                        // Cuts the name part off so that only the address
                                                        // attribute is left for the trimming below.
                                                        fulltagTo = fulltagTo.Remove(ixName, fulltagTo.Length - ixName);
                                                    }

                                                    // The address gets the same trimming as the name:
                                                    // drop the attribute prefix, then one leading quote,
                                                    // one trailing space and one trailing quote.
                                                    fulltagTo = fulltagTo.Replace("OPFContactEmailAddressAddress=", "");
                                                    if (fulltagTo[0] == '\"')
                                                        fulltagTo = fulltagTo.Remove(0, 1);
                                                    if (fulltagTo[fulltagTo.Length - 1] == ' ')
                                                        fulltagTo = fulltagTo.Remove(fulltagTo.Length - 1, 1);
                                                    if (fulltagTo[fulltagTo.Length - 1] == '\"')
                                                        fulltagTo = fulltagTo.Remove(fulltagTo.Length - 1, 1);

                                                    // Entries are joined with "; ". An entry with a
                                                    // display name is written as `Ann <x>`, one without
                                                    // it as the bare address. The whole string is
                                                    // assigned to mailMsg.To in one step after the pass.
                                                    if (strTo.Length > 0)
                                                        strTo += "; ";
                                                    if (dispName.Length > 0)
                                                        strTo += dispName + " " + "<" + fulltagTo + ">";
                                                    else
                                                        strTo += fulltagTo;

                                                    // Drops everything up to five characters into the
                                                    // current Type attribute name. The next searches
                                                    // then find the following address's attributes
                                                    // instead of this one.
                                                    rest = rest.Remove(0, ixType + 5);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // A malformed entry ends up here, for example a Type
                                                // attribute before Address, which makes the
                                                // substring length negative. It stops the remaining
                                                // addresses of this element but not the outer node
                                                // loop.
                                                string strErrMessage = String.Format("{0} exception caught", ex);
                                                Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF03");
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string strErrMessage = String.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF04");
                                        // A read failure ends this list, and the rest of its
                                        // children are left to the main loop.
                                        break;
                                    }
                                }
                            }

                            #endregion

                            #region BCC

                            // Same parsing as the To list, collected into strBCC.
                            if (strPreviousElement == "<OPFMessageCopyBCCAddresses>")
                            {
                                strPreviousElement = String.Empty;
                                while (true)
                                {
                                    try
                                    {
                                        string xmlstring = reader.ReadOuterXml();
                                        if (xmlstring.Length == 0)
                                            break;

                                        if (xmlstring.IndexOf("<emailAddress", 0, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            try
                                            {
                                                string fulltagBcc = string.Empty;
                                                string rest = xmlstring;
                                                string dispName;

                                                while (true)
                                                {
                                                    int ixAddress = rest.IndexOf("OPFContactEmailAddressAddress", 0, StringComparison.OrdinalIgnoreCase);
                                                    int ixType = rest.IndexOf("OPFContactEmailAddressType", 0, StringComparison.OrdinalIgnoreCase);
                                                    if (ixAddress == -1 || ixType == -1)
                                                        break;

                                                    dispName = "";
                                                    fulltagBcc = rest.Substring(ixAddress, ixType - ixAddress);

                                                    int ixName = fulltagBcc.IndexOf("OPFContactEmailAddressName", 0, StringComparison.OrdinalIgnoreCase);
                                                    if (ixName != -1)
                                                    {
                                                        dispName = fulltagBcc.Substring(ixName, fulltagBcc.Length - ixName);
                                                        dispName = dispName.Replace("OPFContactEmailAddressName=", "");
                                                        if (dispName[0] == '\"')
                                                            dispName = dispName.Remove(0, 1);
                                                        if (dispName[dispName.Length - 1] == ' ')
                                                            dispName = dispName.Remove(dispName.Length - 1, 1);
                                                        if (dispName[dispName.Length - 1] == '\"')
                                                            dispName = dispName.Remove(dispName.Length - 1, 1);

                                                        fulltagBcc = fulltagBcc.Remove(ixName, fulltagBcc.Length - ixName);
                                                    }

                                                    fulltagBcc = fulltagBcc.Replace("OPFContactEmailAddressAddress=", "");
                                                    if (fulltagBcc[0] == '\"')
                                                        fulltagBcc = fulltagBcc.Remove(0, 1);
                                                    if (fulltagBcc[fulltagBcc.Length - 1] == ' ')
                                                        fulltagBcc = fulltagBcc.Remove(fulltagBcc.Length - 1, 1);
                                                    if (fulltagBcc[fulltagBcc.Length - 1] == '\"')
                                                        fulltagBcc = fulltagBcc.Remove(fulltagBcc.Length - 1, 1);

                                                    if (strBCC.Length > 0)
                                                        strBCC += "; ";
                                                    if (dispName.Length > 0)
                                                        strBCC += dispName + " " + "<" + fulltagBcc + ">";
                                                    else
                                                        strBCC += fulltagBcc;

                                                    rest = rest.Remove(0, ixType + 5);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string strErrMessage = String.Format("{0} exception caught", ex);
                                                Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF06");
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string strErrMessage = String.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF07");
                                        break;
                                    }
                                }
                            }

                            #endregion

                            #region CC

                            // Same parsing as the To list, collected into strCC.
                            if (strPreviousElement == "<OPFMessageCopyCCAddresses>")
                            {
                                strPreviousElement = String.Empty;
                                while (true)
                                {
                                    try
                                    {
                                        string xmlstring = reader.ReadOuterXml();
                                        if (xmlstring.Length == 0)
                                            break;

                                        if (xmlstring.IndexOf("<emailAddress", 0, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            try
                                            {
                                                string fulltagCC = string.Empty;
                                                string rest = xmlstring;
                                                string dispName;

                                                while (true)
                                                {
                                                    int ixAddress = rest.IndexOf("OPFContactEmailAddressAddress", 0, StringComparison.OrdinalIgnoreCase);
                                                    int ixType = rest.IndexOf("OPFContactEmailAddressType", 0, StringComparison.OrdinalIgnoreCase);
                                                    if (ixAddress == -1 || ixType == -1)
                                                        break;

                                                    dispName = "";
                                                    fulltagCC = rest.Substring(ixAddress, ixType - ixAddress);

                                                    int ixName = fulltagCC.IndexOf("OPFContactEmailAddressName", 0, StringComparison.OrdinalIgnoreCase);
                                                    if (ixName != -1)
                                                    {
                                                        dispName = fulltagCC.Substring(ixName, fulltagCC.Length - ixName);
                                                        dispName = dispName.Replace("OPFContactEmailAddressName=", "");
                                                        if (dispName[0] == '\"')
                                                            dispName = dispName.Remove(0, 1);
                                                        if (dispName[dispName.Length - 1] == ' ')
                                                            dispName = dispName.Remove(dispName.Length - 1, 1);
                                                        if (dispName[dispName.Length - 1] == '\"')
                                                            dispName = dispName.Remove(dispName.Length - 1, 1);

                                                        fulltagCC = fulltagCC.Remove(ixName, fulltagCC.Length - ixName);
                                                    }

                                                    fulltagCC = fulltagCC.Replace("OPFContactEmailAddressAddress=", "");
                                                    if (fulltagCC[0] == '\"')
                                                        fulltagCC = fulltagCC.Remove(0, 1);
                                                    if (fulltagCC[fulltagCC.Length - 1] == ' ')
                                                        fulltagCC = fulltagCC.Remove(fulltagCC.Length - 1, 1);
                                                    if (fulltagCC[fulltagCC.Length - 1] == '\"')
                                                        fulltagCC = fulltagCC.Remove(fulltagCC.Length - 1, 1);

                                                    if (strCC.Length > 0)
                                                        strCC += "; ";
                                                    if (dispName.Length > 0)
                                                        strCC += dispName + " " + "<" + fulltagCC + ">";
                                                    else
                                                        strCC += fulltagCC;

                                                    rest = rest.Remove(0, ixType + 5);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string strErrMessage = String.Format("{0} exception caught", ex);
                                                Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF09");
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string strErrMessage = String.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF10");
                                        break;
                                    }
                                }
                            }

                            #endregion
                            #region FROM

                            // The sender element is read once rather than in a loop. Its entries
                            // are added to strSender with no separator between them.
                            if (strPreviousElement == "<OPFMessageCopySenderAddress>")
                            {
                                strPreviousElement = String.Empty;
                                string xmlstring = reader.ReadOuterXml();
                                // This break leaves the switch case, so the tag bookkeeping at the
                                // end of the Element case is skipped for this node.
                                if (xmlstring.Length == 0)
                                    break;


                                if (xmlstring.IndexOf("<emailAddress", 0, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    try
                                    {
                                        string fulltagFrom = string.Empty;
                                        string rest = xmlstring;
                                        string dispName;

                                        while (true)
                                        {
                                            int ixAddress = rest.IndexOf("OPFContactEmailAddressAddress", 0, StringComparison.OrdinalIgnoreCase);
                                            int ixType = rest.IndexOf("OPFContactEmailAddressType", 0, StringComparison.OrdinalIgnoreCase);
                                            if (ixAddress == -1 || ixType == -1)
                                                break;

                                            dispName = "";
                                            fulltagFrom = rest.Substring(ixAddress, ixType - ixAddress);

                                            int ixName = fulltagFrom.IndexOf("OPFContactEmailAddressName", 0, StringComparison.OrdinalIgnoreCase);
                                            if (ixName != -1)
                                            {
                                                dispName = fulltagFrom.Substring(ixName, fulltagFrom.Length - ixName);
                                                dispName = dispName.Replace("OPFContactEmailAddressName=", "");
                                                if (dispName[0] == '\"')
                                                    dispName = dispName.Remove(0, 1);
                                                if (dispName[dispName.Length - 1] == ' ')
                                                    dispName = dispName.Remove(dispName.Length - 1, 1);
                                                if (dispName[dispName.Length - 1] == '\"')
                                                    dispName = dispName.Remove(dispName.Length - 1, 1);

                                                fulltagFrom = fulltagFrom.Remove(ixName, fulltagFrom.Length - ixName);
                                            }

                                            fulltagFrom = fulltagFrom.Replace("OPFContactEmailAddressAddress=", "");
                                            if (fulltagFrom[0] == '\"')
                                                fulltagFrom = fulltagFrom.Remove(0, 1);
                                            if (fulltagFrom[fulltagFrom.Length - 1] == ' ')
                                                fulltagFrom = fulltagFrom.Remove(fulltagFrom.Length - 1, 1);
                                            if (fulltagFrom[fulltagFrom.Length - 1] == '\"')
                                                fulltagFrom = fulltagFrom.Remove(fulltagFrom.Length - 1, 1);

                                            if (dispName.Length > 0)
                                                strSender += dispName + " " + "<" + fulltagFrom + ">";
                                            else
                                                strSender += fulltagFrom;

                                            rest = rest.Remove(0, ixType + 5);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string strErrMessage = String.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF12");
                                    }
                                }
                            }
                            else
                            {

                                // Checked only when the node did not follow the sender tag.
                                // Entries go into strFrom, joined by "; " as for the To list.
                                if (strPreviousElement == "<OPFMessageCopyFromAddresses>")
                                {
                                    strPreviousElement = String.Empty;
                                    while (true)
                                    {
                                        try
                                        {
                                            string xmlstring = reader.ReadOuterXml();
                                            if (xmlstring.Length == 0)
                                                break;

                                            if (xmlstring.IndexOf("<emailAddress", 0, StringComparison.OrdinalIgnoreCase) == 0)
                                            {
                                                try
                                                {
                                                    string fulltagFrom = string.Empty;
                                                    string rest = xmlstring;
                                                    string dispName;

                                                    while (true)
                                                    {
                                                        int ixAddress = rest.IndexOf("OPFContactEmailAddressAddress", 0, StringComparison.OrdinalIgnoreCase);
                                                        int ixType = rest.IndexOf("OPFContactEmailAddressType", 0, StringComparison.OrdinalIgnoreCase);
                                                        if (ixAddress == -1 || ixType == -1)
                                                            break;

                                                        dispName = "";
                                                        fulltagFrom = rest.Substring(ixAddress, ixType - ixAddress);

                                                        int ixName = fulltagFrom.IndexOf("OPFContactEmailAddressName", 0, StringComparison.OrdinalIgnoreCase);
                                                        if (ixName != -1)
                                                        {
                                                            dispName = fulltagFrom.Substring(ixName, fulltagFrom.Length - ixName);
                                                            dispName = dispName.Replace("OPFContactEmailAddressName=", "");
                                                            if (dispName[0] == '\"')
                                                                dispName = dispName.Remove(0, 1);
                                                            if (dispName[dispName.Length - 1] == ' ')
                                                                dispName = dispName.Remove(dispName.Length - 1, 1);
                                                            if (dispName[dispName.Length - 1] == '\"')
                                                                dispName = dispName.Remove(dispName.Length - 1, 1);

                                                            fulltagFrom = fulltagFrom.Remove(ixName, fulltagFrom.Length - ixName);
                                                        }

                                                        fulltagFrom = fulltagFrom.Replace("OPFContactEmailAddressAddress=", "");
                                                        if (fulltagFrom[0] == '\"')
                                                            fulltagFrom = fulltagFrom.Remove(0, 1);
                                                        if (fulltagFrom[fulltagFrom.Length - 1] == ' ')
                                                            fulltagFrom = fulltagFrom.Remove(fulltagFrom.Length - 1, 1);
                                                        if (fulltagFrom[fulltagFrom.Length - 1] == '\"')
                                                            fulltagFrom = fulltagFrom.Remove(fulltagFrom.Length - 1, 1);

                                                        if (strFrom.Length > 0)
                                                            strFrom += "; ";
                                                        if (dispName.Length > 0)
                                                            strFrom += dispName + " " + "<" + fulltagFrom + ">";
                                                        else
                                                            strFrom += fulltagFrom;

                                                        rest = rest.Remove(0, ixType + 5);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strErrMessage = String.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF14");
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string strErrMessage = String.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF15");
                                            break;
                                        }
                                    }
                                }

                                #endregion

                                #region Attachments

                                // Also inside the else, so it is not reached for a node that
                                // follows the sender tag. Each messageAttachment element is cut
                                // into segments, and its ContentID, Name and URL attributes are
                                // found by string search.
                                if (strPreviousElement == "<OPFMessageCopyAttachmentList>")
                                {
                                    strPreviousElement = String.Empty;

                                    while (true)
                                    {
                                        try
                                        {
                                            string xmlstringAttachments = reader.ReadOuterXml();
                                            if (xmlstringAttachments.Length == 0)
                                                break;

                                            // Only markup that starts with a messageAttachment
                                            // element is parsed; any other child of the list is
                                            // dropped.
                                            if (xmlstringAttachments.IndexOf("<messageAttachment", 0, StringComparison.OrdinalIgnoreCase) == 0)
                                            {
                                                try
                                                {
                                                    string fulltagAttachments = string.Empty;
                                                    string rest = xmlstringAttachments;
                                                    string attrValue;

                                                    while (true)
                                                    {
                                                        int ixMA = rest.IndexOf("<messageAttachment", 0, StringComparison.OrdinalIgnoreCase);
                                                        int ixAttachmentEnd = rest.IndexOf("</messageAttachment>", 0, StringComparison.OrdinalIgnoreCase);
                                                        if (ixMA == -1 || ixAttachmentEnd == -1)
                                                            break;


                                                        attrValue = "";
                                                        // A segment runs from "<messageAttachment" up to,
                                                        // but not including, the matching closing tag, so it
                                                        // holds the start tag with all its attributes.
                                                        fulltagAttachments = rest.Substring(ixMA, ixAttachmentEnd - ixMA);

                                                        int ixAttr = fulltagAttachments.IndexOf("OPFAttachmentContentID", 0, StringComparison.OrdinalIgnoreCase);
                                                        if (ixAttr != -1)
                                                        {
                                                            // The content ID is the text between the ContentID
                                                            // and ContentType attribute names, so ContentID must
                                                            // come first.
                                                            int ixAttrEnd = rest.IndexOf("OPFAttachmentContentType", 0, StringComparison.OrdinalIgnoreCase);
                                                            if (ixAttrEnd != -1)
                                                            {
                                                                attrValue = fulltagAttachments.Substring(ixAttr, ixAttrEnd - ixAttr);
                                                                attrValue = attrValue.Replace("OPFAttachmentContentID=", "");
                                                                if (attrValue[0] == '\"')
                                                                    attrValue = attrValue.Remove(0, 1);
                                                                if (attrValue[attrValue.Length - 1] == ' ')
                                                                    attrValue = attrValue.Remove(attrValue.Length - 1, 1);
                                                                if (attrValue[attrValue.Length - 1] == '\"')
                                                                    attrValue = attrValue.Remove(attrValue.Length - 1, 1);
                                                                // An ID is added only when both markers are found.
                                                                // When it is missing, the padding step after the
                                                                // name keeps the lists aligned.
                                                                contentIDs.Add(attrValue);
                                                            }
                                                        }

                                                        string strFN = String.Empty;
                                                        // The file name runs from OPFAttachmentName to
                                                        // OPFAttachmentURL, so Name must come before URL in
                                                        // the start tag.
                                                        ixAttr = fulltagAttachments.IndexOf("OPFAttachmentName", 0, StringComparison.OrdinalIgnoreCase);
                                                        if (ixAttr != -1)
                                                        {
                                                            int ixAttrEnd = rest.IndexOf("OPFAttachmentURL", 0, StringComparison.OrdinalIgnoreCase);
                                                            if (ixAttrEnd != -1)
                                                            {
                                                                strFN = fulltagAttachments.Substring(ixAttr, ixAttrEnd - ixAttr);
                                                                strFN = strFN.Replace("OPFAttachmentName=", "");
                                                                if (strFN[0] == '\"')
                                                                    strFN = strFN.Remove(0, 1);
                                                                if (strFN[strFN.Length - 1] == ' ')
                                                                    strFN = strFN.Remove(strFN.Length - 1, 1);
                                                                if (strFN[strFN.Length - 1] == '\"')
                                                                    strFN = strFN.Remove(strFN.Length - 1, 1);
                                                                fileNames.Add(strFN);
                                                                // If no content ID was added for this attachment, a
                                                                // blank one is added so that contentIDs[i] and
                                                                // fileNames[i] describe the same attachment.
                                                                // Example: with 2 IDs and now 3 names, one empty ID
                                                                // is appended.
                                                                if (contentIDs.Count != fileNames.Count)
                                                                    contentIDs.Add("");
                                                            }
                                                        }

                                                        ixAttr = fulltagAttachments.IndexOf("OPFAttachmentURL", 0, StringComparison.OrdinalIgnoreCase);
                                                        if (ixAttr != -1)
                                                        {
                                                            // The URL runs to the end of the segment. Trimming
                                                            // drops one leading quote, one trailing '>' and one
                                                            // trailing quote. For a start tag ending in
                                                            // `OPFAttachmentURL="dir/a.png">` this gives
                                                            // `dir/a.png`.
                                                            attrValue = fulltagAttachments.Substring(ixAttr, fulltagAttachments.Length - ixAttr);
                                                            attrValue = attrValue.Replace("OPFAttachmentURL=", "");
                                                            if (attrValue[0] == '\"')
                                                                attrValue = attrValue.Remove(0, 1);
                                                            if (attrValue[attrValue.Length - 1] == '>')
                                                                attrValue = attrValue.Remove(attrValue.Length - 1, 1);
                                                            if (attrValue[attrValue.Length - 1] == '\"')
                                                                attrValue = attrValue.Remove(attrValue.Length - 1, 1);
                                                            fileURLs.Add(attrValue);
                                                        }


                                                        // Moves past the current closing tag so that the
                                                        // next pass finds the following attachment.
                                                        rest = rest.Remove(0, ixAttachmentEnd + 5);
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    string strErrMessage = String.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF17");
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string strErrMessage = String.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF18");
                                            break;
                                        }


                                    }
                                }
                            }

                            #endregion
                            // Records the node the reader is on now. After one of the list
                            // branches above, this is the node where ReadOuterXml stopped, not the
                            // element that started this case. The check below records a closing
                            // tag instead when that is where the reader stopped.
                            strPreviousElement = "<" + reader.Name + ">";
                            strWholeFile += "<" + reader.Name + ">";
                            if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                strPreviousElement = "</" + reader.Name + ">";
                                strWholeFile += "</" + reader.Name + ">";
                            }
                            break;

                        case XmlNodeType.Text:
                            strWholeFile += reader.Value;
                            // Text goes to a field chosen by the tag seen just before it: the
                            // subject, dates, body and HTML flag each come from the text node that
                            // follows their start tag. Later text under the same tag replaces
                            // earlier text rather than adding to it.
                            if (strPreviousElement == "<OPFMessageCopySubject>")
                                subject = reader.Value;
                            else if (strPreviousElement == "<OPFMessageCopyModDate>")
                                strLastModified = reader.Value;
                            else if (strPreviousElement == "<OPFMessageCopySentTime>")
                                strSent = reader.Value;
                            else if (strPreviousElement == "<OPFMessageCopyReceivedTime>")
                                strReceived = reader.Value;
                            else if (strPreviousElement == "<OPFMessageCopyBody>")
                                strBody = reader.Value;
                            else if (strPreviousElement == "<OPFMessageGetHasHTML>")
                                strHasHTML = reader.Value;
                            else if (strPreviousElement == "<OPFMessageGetIsRead>")
                                strIsRead = reader.Value;

                            break;

                        case XmlNodeType.EndElement:
                            // Recording the closing tag means text that follows it is not taken as
                            // the value of the element before it.
                            strPreviousElement = "</" + reader.Name + ">";
                            strWholeFile += "</" + reader.Name + ">";
                            break;

                    }
                }
                catch (Exception ex)
                {
                    string strErrMessage = String.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF25");
                }
            }
            while (reader.Read());


            // After the pass, the collected strings are pushed into mailMsg. Each assignment has
            // its own try, so a value the library rejects costs only that field.
            reader.Close();
            try
            {
                // The joined address string goes through the library's string conversion. If that
                // assignment throws, a placeholder sender with the name Unknown is set instead.
                mailMsg.From = strFrom;
            }
            catch (Exception ex)
            {
                mailMsg.From = new MailAddress("unknown@unknown.com ", "Unknown", false);
                string strErrMessage = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF26");
            }

            try
            {
                // To, CC and Bcc take the "; "-joined strings built above. An empty list string is
                // assigned as it is.
                mailMsg.To = strTo;
            }
            catch (Exception ex)
            {
                string strErrMessage = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF27");
            }

            try
            {
                mailMsg.CC = strCC;
            }
            catch (Exception ex)
            {
                string strErrMessage = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF28");
            }

            try
            {
                mailMsg.Bcc = strBCC;
            }
            catch (Exception ex)
            {
                string strErrMessage = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF29");
            }

            try
            {
                mailMsg.Subject = subject;
            }
            catch (Exception ex)
            {
                string strErrMessage = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF30");
            }

            // Rewrites references in the body. For each attachment whose name contains a dot and
            // whose content ID is not empty, every occurrence of the ID in the body becomes the
            // file name. Example: with ID `img1` and name `pic.png`, `src="cid:img1"` becomes
            // `src="cid:pic.png"`, and the next step strips the `cid:` prefix.
            for (int i = 0; i < fileNames.Count; i++)
                try
                {
                    string attachmentName = string.Empty;
                    try
                    {
                        if (fileNames[i].LastIndexOf('.') != -1)
                            attachmentName = fileNames[i];
                    }
                    catch (Exception ex)
                    {
                        attachmentName = string.Empty;
                        string strErrMessage = String.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF31");
                    }

                    string contentID = string.Empty;
                    try
                    {
                        // contentIDs can be shorter than fileNames. The index failure is logged,
                        // and the empty ID skips the replacement for this attachment.
                        contentID = contentIDs[i];
                    }
                    catch (Exception ex)
                    {
                        string strErrMessage = String.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF32");
                    }

                    if (contentID.Length > 0 && attachmentName.Length > 0)
                        strBody = strBody.Replace(contentID, attachmentName);
                }
                catch (Exception ex)
                {
                    string strErrMessage = String.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF33");
                }

            bool bInlineAttachment = false;
            try
            {
                // Any remaining `cid:` means the body points at inline parts. Removing the prefix
                // leaves bare file names, and the flag makes the attachment step below also copy
                // each file into a temp folder under those names.
                if (strBody.IndexOf("cid:", 0, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    bInlineAttachment = true;
                    strBody = strBody.Replace("cid:", "");
                }
            }
            catch (Exception ex)
            {
                string strErrMessage = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF34");
            }

            try
            {
                // Only the first character of the HTML flag counts: '1' sets HtmlBody, anything
                // else sets the plain Body. An empty flag makes Substring throw, and the catch
                // sets an empty plain body.
                if (strHasHTML.Substring(0, 1) == "1")
                    mailMsg.HtmlBody = strBody;
                else
                    mailMsg.Body = strBody;
            }
            catch (Exception ex)
            {
                string strErrMessage = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF35");
                mailMsg.Body = "";
            }
            try
            {
                // With bWriteTime false, the order is the received time when present, then the
                // sent time, then the modification date. The chosen text is parsed with
                // Convert.ToDateTime, treated as UTC and converted to local time.
                if (bWriteTime && strSent.Length > 0)
                {
                    TimeZone zone = TimeZone.CurrentTimeZone;
                    DateTime vtime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strSent), TimeZoneInfo.Local);
                    mailMsg.Date = vtime;
                }
                else if (strReceived.Length > 0)
                {
                    TimeZone zone = TimeZone.CurrentTimeZone;
                    DateTime vtime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strReceived), TimeZoneInfo.Local);
                    mailMsg.Date = vtime;
                }
                else if (strReceived.Length == 0 && strSent.Length > 0)
                {
                    TimeZone zone = TimeZone.CurrentTimeZone;
                    DateTime vtime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strSent), TimeZoneInfo.Local);
                    mailMsg.Date = vtime;
                }
                else
                {
                    TimeZone zone = TimeZone.CurrentTimeZone;
                    // Reached when both received and sent times are empty. An empty or unparsable
                    // modification date throws and goes to the catch.
                    DateTime vtime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strLastModified), TimeZoneInfo.Local);
                    mailMsg.Date = vtime;
                }
            }
            catch (Exception ex)
            {
                // If conversion fails the modified date is used as is, without time zone
                // conversion. When that does not parse either, the date is left as it was.
                mailMsg.Date = DateTime.TryParse(strLastModified, out DateTime lastModifiedDate) ? lastModifiedDate : mailMsg.Date;
                string strErrMessage = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF36");
            }
            try
            {
                DateTime vtime2 = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strSent), TimeZoneInfo.Local);
            }
            catch (Exception ex)
            {
                DateTime.TryParse(strSent, out DateTime vtime);
                string strErrMessage = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF3601");
            }
            try
            {
                string strAttachmentsPath = string.Empty;
                int ixLSlash;
                // The folder is built from the XML file's directory: for `/t/m/a.xml` it is `/t/m`
                // followed by the fixed subfolder name. With no '/' in strPath it stays empty, and
                // every path built from it starts at the root.
                ixLSlash = strPath.LastIndexOf('/');
                if (ixLSlash != -1)
                {
                    strAttachmentsPath = strPath.Substring(0, ixLSlash);
                    strAttachmentsPath += "/com.microsoft.__Attachments";
                }

                // For each attachment: choose a target file name, find the stored file by the last
                // segment of its URL, and attach a renamed copy when that file exists. A failure
                // skips only this attachment.
                for (int i = 0; i < fileNames.Count; i++)
                    try
                    {
                        string fileName = string.Empty;
                        try
                        {
                            if (fileNames[i].LastIndexOf('.') != -1)
                                fileName = fileNames[i];
                        }
                        catch (Exception ex)
                        {
                            fileName = String.Empty;
                            string strErrMessage = String.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF38");
                        }
                        try
                        {
                            // Without a dotted name, the content ID is used as the file name. If
                            // the ID index is out of range, the catch falls back to the raw name.
                            if (fileName == String.Empty)
                            {
                                fileName = contentIDs[i];
                                if (fileName.LastIndexOf('.') == -1)
                                    if (fileNames[i].LastIndexOf('.') != -1)
                                        fileName = fileNames[i];
                            }
                        }
                        catch (Exception ex)
                        {
                            fileName = fileNames[i];
                            string strErrMessage = String.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF39");
                        }

                        int ixNameSlash;
                        // Keeps only the part after the last '/'. For `sub/pic.png` the copy goes
                        // straight into the attachments folder as `pic.png`.
                        ixNameSlash = fileName.LastIndexOf("/", StringComparison.CurrentCulture);
                        if (ixNameSlash != -1)
                        {
                            int iLen = fileName.Length;
                            fileName = fileName.Substring(ixNameSlash + 1, iLen - ixNameSlash - 1);
                        }

                        string pathFileName = strAttachmentsPath + "/" + fileName;
                        string fileURLName = String.Empty;
                        // The stored file is named after the URL's last segment with the &lt;,
                        // &gt; and &amp; escapes undone, so `.../a&amp;b` gives `a&b`. If fileURLs
                        // has no entry at this index, the exception skips the attachment.
                        int ixURLSlash = fileURLs[i].LastIndexOf('/');
                        if (ixURLSlash != -1)
                        {
                            fileURLName = fileURLs[i].Substring(ixURLSlash + 1);
                            fileURLName = fileURLName.Replace("&lt;", "<");
                            fileURLName = fileURLName.Replace("&gt;", ">");
                            fileURLName = fileURLName.Replace("&amp;", "&");
                        }
                        string fileOLMURLFileName = strAttachmentsPath + "/" + fileURLName;

                        // An attachment whose stored file is missing is skipped without a log
                        // entry. The copy overwrites any file already at the target. The
                        // attachment is built from that copy, so it carries the chosen name.
                        if (File.Exists(fileOLMURLFileName))
                        {
                            File.Copy(fileOLMURLFileName, pathFileName, true);
                            // For bodies that had `cid:` references, each copied file is also
                            // placed in a fixed folder inside the temp directory, under the name
                            // the body now uses.
                            if (bInlineAttachment)
                                try
                                {
                                    string strInlineImagePath = System.IO.Path.GetTempPath();
                                    // Adds a separator when the path from GetTempPath has no
                                    // trailing '/'.
                                    if (strInlineImagePath.EndsWith("/") == false)
                                        strInlineImagePath += "/";
                                    strInlineImagePath += "PDS_WizardTemp";

                                    try
                                    {
                                        // CreateDirectory does nothing when the folder already
                                        // exists. A failure is logged and the copy below is still
                                        // tried.
                                        Directory.CreateDirectory(strInlineImagePath);
                                    }
                                    catch (Exception ex)
                                    {
                                        string strErrMessage = String.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF4101");
                                    }

                                    strInlineImagePath += "/" + fileName;
                                    File.Copy(fileOLMURLFileName, strInlineImagePath, true);
                                }
                                catch (Exception ex)
                                {
                                    string strErrMessage = String.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF41");
                                }
                            mailMsg.Attachments.Add(new Attachment(pathFileName));
                        }
                    }
                    catch (Exception ex)
                    {
                        string strErrMessage = String.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF42");
                    }
            }
            catch (Exception ex)
            {
                string strErrMessage = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF44");
            }

            try
            {
                // Marks the filled message as not a draft.
                mailMsg.IsDraft = false;
                MsgSaveOptions option;
                option = new MsgSaveOptions(MailMessageSaveType.OutlookMessageFormatUnicode);
                option.PreserveOriginalDates = true;
            }
            catch (Exception ex)
            {
                string strErrMessage = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.RXF45");
            }



            return 0;
        }

        /// <summary>
        /// Sets the titles of RPaneTable's second and third columns. There is no catch here, so a
        /// table with fewer than three columns throws to the caller.
        /// </summary>
        public void ChangeColumnName(string name1, string name2)
        {
            NSTableColumn[] cols = RPaneTable.TableColumns();
            ((NSTableColumn)cols.GetValue(1)).Title = name1;
            ((NSTableColumn)cols.GetValue(2)).Title = name2;
        }
        /// <summary>
        /// On every call, reattaches tableDataSourceObj and a new TableDelegate built over it, then
        /// reloads, so the table shows the list's current contents. Any failure is logged.
        /// </summary>
        public void RefreshTable()
        {
            try
            {
                RPaneTable.DataSource = tableDataSourceObj;
                RPaneTable.Delegate = new TableDelegate(tableDataSourceObj);
                RPaneTable.ReloadData();
            }
            catch(Exception ex)
            {
                string strErrMessage = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.RT01");
            }
        }
        /// <summary>
        /// Scrolls so the row at index Count - 1 is visible and shows the row count in the footer,
        /// for example "Items: 12" for 12 rows.
        /// </summary>
        public void ShowLastLineInTable()
        {
            try
            {
                RPaneTable.ScrollRowToVisible(tableDataSourceObj.TableList.Count - 1);
                FooterLabelText.StringValue = "Items: " + tableDataSourceObj.TableList.Count.ToString();
            }
            catch (Exception ex)
            {
                string strErrMessage = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.SLLIT01");
            }
        }
        /// <summary>
        /// Builds the exit dialog from the main storyboard under the identifier ExitSBI and shows
        /// it in its own window. The storyboard, controller and window are kept in the class's
        /// fields. The `as` cast gives null for a controller of any other type.
        /// </summary>
        public void ShowExitDlg()
        {
            try
            {
                storyboard = NSStoryboard.MainStoryboard;
                controller = storyboard.InstantiateControllerWithIdentifier("ExitSBI") as ExitDlg;

                // MakeKeyAndOrderFront brings the window to the front and gives it focus. The
                // window controller created afterwards is then asked to show that same window.
                window = NSWindow.GetWindowWithContentViewController(controller);
                window.MakeKeyAndOrderFront(this);

                NSWindowController windowController = new NSWindowController(window);
                windowController.ShowWindow(this);
            }
            catch (Exception ex)
            {
                string strErrMessage = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrMessage + " in VC.SED01");
            }
        }
    }
}
