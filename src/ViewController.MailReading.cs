/*
 * Turns one XML message export into an Aspose.Email MailMessage and adds it as a row to the view
 * controller's table. ReadXMLFile walks the file with a forward-only XmlTextReader and keeps the
 * last tag it saw in strElement, so that a text node, or the first child of a list element, can be
 * matched to the tag that encloses it. Address lists and attachment lists are taken as raw outer
 * markup and cut apart by searching for attribute names; this fills the recipient strings and
 * three attachment lists that are read by the same index. After the reader closes, the collected
 * values are applied to the message, inline cid references in the body are rewritten, and
 * attachment files are copied beside the export and attached. The row is then added and a table
 * refresh is queued on the main thread. A contacts or appointments element at the start of a line
 * ends the read at once with its own return code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using AppKit;
using Aspose.Email;
using Foundation;

namespace MsgViewer 
{
     public partial class ViewController : NSViewController
     {
        /// <summary>
        /// Returns 1 for a contacts export, 2 for an appointments export and 0 otherwise, even when
        /// parts of the message could not be read. A table row is added only on the path that
        /// returns 0. Nearly every step has its own try block that logs through Log.WriteErrorLog
        /// with a short location tag and then carries on, so a bad field usually keeps its default
        /// value and the rest of the message is still built.
        /// </summary>
        private int ReadXMLFile(string strPath)
        {
            // This flag stays false throughout the method. Because of that, the date selection
            // below tries the received time before the sent time.
            bool bWriteTime = false;
            // These strings are filled from text nodes or from parsed address markup. Each stays
            // empty when its element is absent, and that decides the fallbacks used after the
            // loop. For example, an empty strHasHtml ends with an empty plain body, and an empty
            // strFrom ends with the placeholder sender.
            string strSubject = string.Empty;
            string strTo = string.Empty;
            string strFrom = string.Empty;
            string strCC = string.Empty;
            string strBCC = string.Empty;
            string strReceived = string.Empty;
            string strSent = string.Empty;
            string strLastModified = string.Empty;
            string strBody = string.Empty;
            string strHasHtml = string.Empty;
            string strRead = string.Empty;
            // The three attachment lists are read side by side with one index i after the loop.
            // ContentIDList gets an empty entry when an attachment has a name but no content id,
            // so its entries stay paired with AttachmentNameList.
            List<string> ContentIDList = new List<string>();
            List<string> AttachmentNameList = new List<string>();
            List<string> AttachmentURLList = new List<string>();
            using XmlTextReader objReader = new XmlTextReader(strPath);
            // With no resolver, no external DTDs or entities are fetched while the file is read.
            objReader.XmlResolver = null;
            // Holds the most recent start or end tag as text, such as "<OPFMessageCopySubject>" or
            // "</OPFMessageCopySubject>". Whitespace, comments and the other node types not
            // handled in the switch leave it unchanged, so the next text or element node is judged
            // against it.
            string strElement = string.Empty;
            string strData = string.Empty;
            // Only the per-node work is inside the try blocks. An exception thrown by Read itself,
            // for malformed XML, leaves the method and no row is added; the reader is still
            // disposed.
            while (objReader.Read())
            {
                // Guards the handling of one node. Anything thrown while handling it is logged as
                // RXF25, and the loop goes on to the next Read.
                try
                {
                try
                {
                    // LinePosition is the 1-based column of the element's name, so 2 matches only
                    // a tag that begins in the first column of its line. An indented element with
                    // the same name is ignored. The test also matches an end tag with that name.
                    if ((objReader.Name == "contacts") && (objReader.LinePosition==2))
                    {
                        // The caller gets 1, and none of the message building or table work below
                        // runs. The using declaration would dispose the reader on return anyway.
                        objReader.Close();
                        return 1;
                    }
                    else if ((objReader.Name == "appointments") && (objReader.LinePosition == 2))
                    {
                        // Same early exit for an appointments export, returning 2.
                        objReader.Close();
                        return 2;
                    }
                }
                catch(Exception ex)
                {
                    // Only the two name checks are guarded here. A failure is logged as RXF01, and
                    // the node is still handled below.
                    string strErr = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" "+strErr+" in VC.RXF01");
                }
                    
                // Queued with BeginInvokeOnMainThread for every node that gets past the checks
                // above. It runs later on the main thread, once per queued call, and never holds
                // up the read.
                BeginInvokeOnMainThread(delegate
                {
                    ChangeColumnName(Constants.GLOBAL_CONSTANTS_FROM, Constants.GLOBAL_CONSTANTS_TO);
                });
                // Only three node types are handled. In the Element case, the list branches fire
                // when the previous tag opened a list element, because the current element is then
                // that list's first child.
                switch (objReader.NodeType)
                {

                    case XmlNodeType.Element:

                        // Reached when the previous tag was <OPFMessageCopyToAddresses> and the
                        // reader is now on its first child element. Every parsed entry is appended
                        // to strTo.
                        if (strElement == "<OPFMessageCopyToAddresses>")
                        {
                            strElement = string.Empty;
                            // Each ReadOuterXml call returns the current element with all its
                            // content as markup and moves the reader past it. An empty result ends
                            // the list. This loop is what consumes the list's children, so the
                            // outer while never sees them as separate nodes.
                            while (true)
                            {
                                try
                                {
                                    string strEmailNode = objReader.ReadOuterXml();
                                    if (strEmailNode.Length == 0)
                                    {
                                        break;
                                    }
                                    // Only children whose markup begins with <emailAddress,
                                    // compared case-insensitively, are parsed. Any other child is
                                    // read past and dropped.
                                    if (strEmailNode.IndexOf("<emailAddress", 0, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        try
                                        {
                                            string strCutAddress = string.Empty;
                                            // strSubCutAddress holds the markup still to scan.
                                            // Each pass takes one Address/Type pair from it and
                                            // cuts it away, so every pair found in this child is
                                            // collected.
                                            string strSubCutAddress = strEmailNode;
                                            while (true)
                                            {
                                                // Attributes are found by name in the raw text, not
                                                // through the reader. The parse therefore expects
                                                // Address first, an optional Name next, and Type
                                                // last. If Type came before Address, the Substring
                                                // length would be negative and throw; that is logged
                                                // as RXF03 and ends this child.
                                                int iEmailAddressIndex = strSubCutAddress.IndexOf("OPFContactEmailAddressAddress", 0, StringComparison.CurrentCultureIgnoreCase);
                                                int iEmailTypeIndex = strSubCutAddress.IndexOf("OPFContactEmailAddressType", 0, StringComparison.CurrentCultureIgnoreCase);
                                                if ((iEmailAddressIndex != -1) && (iEmailTypeIndex != -1))
                                                {
                                                    string strEmailName = "";
                                                    // Worked example: with Address at index 14 and Type
                                                    // at index 69, the cut is the 55 characters starting
                                                    // at 14. It holds the Address attribute and any Name
                                                    // attribute, but not Type.
                                                    strCutAddress = strSubCutAddress.Substring(iEmailAddressIndex, iEmailTypeIndex - iEmailAddressIndex);
                                                    int iNameIndex = strCutAddress.IndexOf("OPFContactEmailAddressName", 0, StringComparison.CurrentCultureIgnoreCase);
                                                    if (iNameIndex != -1)
                                                    {
                                                        // The name runs from its attribute name to the end
                                                        // of the cut. The prefix is removed wherever it
                                                        // appears. Then one leading DOUBLEQUOTES character
                                                        // is stripped, followed by one trailing SPACE
                                                        // character and one trailing DOUBLEQUOTES character,
                                                        // in that order, to undo the quoting and the
                                                        // separator before Type.
                                                        strEmailName = strCutAddress.Substring(iNameIndex, strCutAddress.Length - iNameIndex);
                                                        strEmailName = strEmailName.Replace("OPFContactEmailAddressName=",Constants.GLOBAL_CONSTANTS_EMPTY);
                                                        if (strEmailName[0] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                        {
                                                            strEmailName = strEmailName.Remove(0, 1);
                                                        }
                                                        if (strEmailName[strEmailName.Length - 1] == Constants.GLOBAL_CONSTANTS_SPACE[0])
                                                        {
                                                            strEmailName = strEmailName.Remove(strEmailName.Length - 1, 1);
                                                        }
                                                        if (strEmailName[strEmailName.Length - 1] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                        {
                                                            strEmailName = strEmailName.Remove(strEmailName.Length - 1, 1);
                                                        }
                                                        // Cutting the name part away leaves only the Address
                                                        // attribute to clean up.
                                                        strCutAddress = strCutAddress.Remove(iNameIndex, strCutAddress.Length - iNameIndex);
                                                    }
                                                    // The same three trims as for the name reduce the
                                                    // attribute to the bare address text. Entity escapes
                                                    // in the raw markup are not decoded.
                                                    strCutAddress = strCutAddress.Replace("OPFContactEmailAddressAddress=", Constants.GLOBAL_CONSTANTS_EMPTY);
                                                    if (strCutAddress[0] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                    {
                                                        strCutAddress = strCutAddress.Remove(0, 1);
                                                    }
                                                    if (strCutAddress[strCutAddress.Length - 1] == Constants.GLOBAL_CONSTANTS_SPACE[0])
                                                    {
                                                        strCutAddress = strCutAddress.Remove(strCutAddress.Length - 1, 1);
                                                    }
                                                    if (strCutAddress[strCutAddress.Length - 1] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                    {
                                                        strCutAddress = strCutAddress.Remove(strCutAddress.Length - 1, 1);
                                                    }
                                                    // The "; " separator is added only when strTo
                                                    // already has text, so two entries give "first;
                                                    // second".
                                                    if (strTo.Length > 0)
                                                    {
                                                        strTo = strTo + "; ";
                                                    }
                                                    // A named entry is written as the name, the SPACE
                                                    // constant, and the address between the
                                                    // ANGLELEFTBRACKET and ANGLERIGHTBRACKET constants.
                                                    // An entry without a name is written as the bare
                                                    // address.
                                                    if (strEmailName.Length>0)
                                                    {
                                                        strTo = strTo + strEmailName + Constants.GLOBAL_CONSTANTS_SPACE + Constants.GLOBAL_CONSTANTS_ANGLELEFTBRACKET+ strCutAddress +Constants.GLOBAL_CONSTANTS_ANGLERIGHTBRACKET;
                                                    }
                                                    else
                                                    {
                                                        strTo = strTo + strCutAddress;
                                                    }
                                                    // Removes everything up to the Type attribute plus
                                                    // GLOBAL_CONSTANTS_INT_5 more characters. As long as
                                                    // that constant is positive, the next IndexOf no
                                                    // longer finds this entry's Type. The loop then
                                                    // moves to the next pair, or ends when either name
                                                    // is missing.
                                                    strSubCutAddress = strSubCutAddress.Remove(0, iEmailTypeIndex + Constants.GLOBAL_CONSTANTS_INT_5);
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                        }

                                        catch(Exception ex)
                                        {
                                            // A parse failure drops only the remaining entries of
                                            // this child. The loop above goes on with the next
                                            // child.
                                            string strErr = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + strErr + " in VC.RXF03");
                                        }
                                    }
                                }
                                catch(Exception ex)
                                {
                                    // A failure in ReadOuterXml or the prefix test ends the whole
                                    // list, and the reader stays wherever it stopped.
                                    string strErr = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + strErr + " in VC.RXF04");
                                    break;
                                }
                            }
                        }
                        else if (strElement == "<OPFMessageCopyBCCAddresses>")
                        {
                            // Reached after <OPFMessageCopyBCCAddresses>. Uses the same parse as
                            // the To list, collecting into strBCC; failures are logged as RXF06
                            // for one child and RXF07 for the list.
                            strElement = string.Empty;
                            while (true)
                            {
                                try
                                {
                                    string strEmailNode = objReader.ReadOuterXml();
                                    if (strEmailNode.Length == 0)
                                    {
                                        break;
                                    }
                                    if (strEmailNode.IndexOf("<emailAddress", 0, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        try
                                        {
                                            string strCutAddress = string.Empty;
                                            string strSubCutAddress = strEmailNode;
                                            while (true)
                                            {
                                                int iEmailAddressIndex = strSubCutAddress.IndexOf("OPFContactEmailAddressAddress", 0, StringComparison.CurrentCultureIgnoreCase);
                                                int iEmailTypeIndex = strSubCutAddress.IndexOf("OPFContactEmailAddressType", 0, StringComparison.CurrentCultureIgnoreCase);
                                                if ((iEmailAddressIndex != -1) && (iEmailTypeIndex != -1))
                                                {
                                                    string strEmailName = "";
                                                    strCutAddress = strSubCutAddress.Substring(iEmailAddressIndex, iEmailTypeIndex - iEmailAddressIndex);
                                                    int iNameIndex = strCutAddress.IndexOf("OPFContactEmailAddressName", 0, StringComparison.CurrentCultureIgnoreCase);
                                                    if (iNameIndex != -1)
                                                    {
                                                        strEmailName = strCutAddress.Substring(iNameIndex, strCutAddress.Length - iNameIndex);
                                                        strEmailName = strEmailName.Replace("OPFContactEmailAddressName=", Constants.GLOBAL_CONSTANTS_EMPTY);
                                                        if (strEmailName[0] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                        {
                                                            strEmailName = strEmailName.Remove(0, 1);
                                                        }
                                                        if (strEmailName[strEmailName.Length - 1] == Constants.GLOBAL_CONSTANTS_SPACE[0])
                                                        {
                                                            strEmailName = strEmailName.Remove(strEmailName.Length - 1, 1);
                                                        }
                                                        if (strEmailName[strEmailName.Length - 1] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                        {
                                                            strEmailName = strEmailName.Remove(strEmailName.Length - 1, 1);
                                                        }
                                                        strCutAddress = strCutAddress.Remove(iNameIndex, strCutAddress.Length - iNameIndex);
                                                    }
                                                    strCutAddress = strCutAddress.Replace("OPFContactEmailAddressAddress=", Constants.GLOBAL_CONSTANTS_EMPTY);
                                                    if (strCutAddress[0] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                    {
                                                        strCutAddress = strCutAddress.Remove(0, 1);
                                                    }
                                                    if (strCutAddress[strCutAddress.Length - 1] == Constants.GLOBAL_CONSTANTS_SPACE[0])
                                                    {
                                                        strCutAddress = strCutAddress.Remove(strCutAddress.Length - 1, 1);
                                                    }
                                                    if (strCutAddress[strCutAddress.Length - 1] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                    {
                                                        strCutAddress = strCutAddress.Remove(strCutAddress.Length - 1, 1);
                                                    }
                                                    // strBCC gets a "; " separator before every entry
                                                    // after the first.
                                                    if (strBCC.Length > 0)
                                                    {
                                                        strBCC = strBCC + "; ";
                                                    }
                                                    if (strEmailName.Length > 0)
                                                    {
                                                        strBCC = strBCC + strEmailName + Constants.GLOBAL_CONSTANTS_SPACE + Constants.GLOBAL_CONSTANTS_ANGLELEFTBRACKET + strCutAddress + Constants.GLOBAL_CONSTANTS_ANGLERIGHTBRACKET;
                                                    }
                                                    else
                                                    {
                                                        strBCC = strBCC + strCutAddress;
                                                    }
                                                    strSubCutAddress = strSubCutAddress.Remove(0, iEmailTypeIndex + Constants.GLOBAL_CONSTANTS_INT_5);
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        catch(Exception ex)
                                        {
                                            string strErr = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + strErr + " in VC.RXF06");
                                        }
                                    }
                                }
                                catch(Exception ex)
                                {
                                    string strErr = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + strErr + " in VC.RXF07");
                                    break;
                                }
                            }
                        }
                        else if (strElement == "<OPFMessageCopyCCAddresses>")
                        {
                            // Reached after <OPFMessageCopyCCAddresses>. Uses the same parse,
                            // collecting into strCC; failures are logged as RXF09 for one child
                            // and RXF10 for the list.
                            strElement = string.Empty;
                            while (true)
                            {
                                try
                                {
                                    string strEmailNode = objReader.ReadOuterXml();
                                    if (strEmailNode.Length == 0)
                                    {
                                        break;
                                    }
                                    if (strEmailNode.IndexOf("<emailAddress", 0, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        try
                                        {
                                            string strCutAddress = string.Empty;
                                            string strSubCutAddress = strEmailNode;
                                            while (true)
                                            {
                                                int iEmailAddressIndex = strSubCutAddress.IndexOf("OPFContactEmailAddressAddress", 0, StringComparison.CurrentCultureIgnoreCase);
                                                int iEmailTypeIndex = strSubCutAddress.IndexOf("OPFContactEmailAddressType", 0, StringComparison.CurrentCultureIgnoreCase);
                                                if ((iEmailAddressIndex != -1) && (iEmailTypeIndex != -1))
                                                {
                                                    string strEmailName = "";
                                                    strCutAddress = strSubCutAddress.Substring(iEmailAddressIndex, iEmailTypeIndex - iEmailAddressIndex);
                                                    int iNameIndex = strCutAddress.IndexOf("OPFContactEmailAddressName", 0, StringComparison.CurrentCultureIgnoreCase);
                                                    if (iNameIndex != -1)
                                                    {
                                                        strEmailName = strCutAddress.Substring(iNameIndex, strCutAddress.Length - iNameIndex);
                                                        strEmailName = strEmailName.Replace("OPFContactEmailAddressName=", Constants.GLOBAL_CONSTANTS_EMPTY);
                                                        if (strEmailName[0] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                        {
                                                            strEmailName = strEmailName.Remove(0, 1);
                                                        }
                                                        if (strEmailName[strEmailName.Length - 1] == Constants.GLOBAL_CONSTANTS_SPACE[0])
                                                        {
                                                            strEmailName = strEmailName.Remove(strEmailName.Length - 1, 1);
                                                        }
                                                        if (strEmailName[strEmailName.Length - 1] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                        {
                                                            strEmailName = strEmailName.Remove(strEmailName.Length - 1, 1);
                                                        }
                                                        strCutAddress = strCutAddress.Remove(iNameIndex, strCutAddress.Length - iNameIndex);
                                                    }
                                                    strCutAddress = strCutAddress.Replace("OPFContactEmailAddressAddress=", Constants.GLOBAL_CONSTANTS_EMPTY);
                                                    if (strCutAddress[0] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                    {
                                                        strCutAddress = strCutAddress.Remove(0, 1);
                                                    }
                                                    if (strCutAddress[strCutAddress.Length - 1] == Constants.GLOBAL_CONSTANTS_SPACE[0])
                                                    {
                                                        strCutAddress = strCutAddress.Remove(strCutAddress.Length - 1, 1);
                                                    }
                                                    if (strCutAddress[strCutAddress.Length - 1] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                    {
                                                        strCutAddress = strCutAddress.Remove(strCutAddress.Length - 1, 1);
                                                    }
                                                    // strCC is joined with "; " in the same way as strTo
                                                    // and strBCC.
                                                    if (strCC.Length > 0)
                                                    {
                                                        strCC = strCC + "; ";
                                                    }
                                                    if (strEmailName.Length > 0)
                                                    {
                                                        strCC = strCC + strEmailName + Constants.GLOBAL_CONSTANTS_SPACE + Constants.GLOBAL_CONSTANTS_ANGLELEFTBRACKET + strCutAddress + Constants.GLOBAL_CONSTANTS_ANGLERIGHTBRACKET;
                                                    }
                                                    else
                                                    {
                                                        strCC = strCC + strCutAddress;
                                                    }
                                                    strSubCutAddress = strSubCutAddress.Remove(0, iEmailTypeIndex + Constants.GLOBAL_CONSTANTS_INT_5);
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        catch(Exception ex)
                                        {
                                            string strErr = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + strErr + " in VC.RXF09");
                                        }

                                    }
                                }
                                catch(Exception ex)
                                {
                                    string strErr = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + strErr + " in VC.RXF10");
                                    break;
                                }

                            }
                        }
                        else if (strElement == "<OPFMessageCopySenderAddress>")
                        {
                            // The sender element is read once, not in a loop, so only its first
                            // child is taken.
                            strElement = string.Empty;
                            // This call has no try block of its own, so a failure here goes to the
                            // node-level catch as RXF25.
                            string strEmailNode = objReader.ReadOuterXml();
                            // Here break leaves the switch case, which also skips recording the
                            // current tag at the end of the Element case.
                            if (strEmailNode.Length == 0)
                            {
                                break;
                            }
                            // A sender child must begin with <emailAddress, like the list
                            // children; anything else leaves strFrom unchanged.
                            if (strEmailNode.IndexOf("<emailAddress", 0, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                try
                                {
                                    string strCutAddress = string.Empty;
                                    string strSubCutAddress = strEmailNode;
                                    while (true)
                                    {
                                        int iEmailAddressIndex = strSubCutAddress.IndexOf("OPFContactEmailAddressAddress", 0, StringComparison.CurrentCultureIgnoreCase);
                                        int iEmailTypeIndex = strSubCutAddress.IndexOf("OPFContactEmailAddressType", 0, StringComparison.CurrentCultureIgnoreCase);
                                        if ((iEmailAddressIndex != -1) && (iEmailTypeIndex != -1))
                                        {
                                            string strEmailName = "";
                                            strCutAddress = strSubCutAddress.Substring(iEmailAddressIndex, iEmailTypeIndex - iEmailAddressIndex);
                                            int iNameIndex = strCutAddress.IndexOf("OPFContactEmailAddressName", 0, StringComparison.CurrentCultureIgnoreCase);
                                            if (iNameIndex != -1)
                                            {
                                                strEmailName = strCutAddress.Substring(iNameIndex, strCutAddress.Length - iNameIndex);
                                                strEmailName = strEmailName.Replace("OPFContactEmailAddressName=", Constants.GLOBAL_CONSTANTS_EMPTY);
                                                if (strEmailName[0] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                {
                                                    strEmailName = strEmailName.Remove(0, 1);
                                                }
                                                if (strEmailName[strEmailName.Length - 1] == Constants.GLOBAL_CONSTANTS_SPACE[0])
                                                {
                                                    strEmailName = strEmailName.Remove(strEmailName.Length - 1, 1);
                                                }
                                                if (strEmailName[strEmailName.Length - 1] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                {
                                                    strEmailName = strEmailName.Remove(strEmailName.Length - 1, 1);
                                                }
                                                strCutAddress = strCutAddress.Remove(iNameIndex, strCutAddress.Length - iNameIndex);
                                            }
                                            strCutAddress = strCutAddress.Replace("OPFContactEmailAddressAddress=", Constants.GLOBAL_CONSTANTS_EMPTY);
                                            if (strCutAddress[0] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                            {
                                                strCutAddress = strCutAddress.Remove(0, 1);
                                            }
                                            if (strCutAddress[strCutAddress.Length - 1] == Constants.GLOBAL_CONSTANTS_SPACE[0])
                                            {
                                                strCutAddress = strCutAddress.Remove(strCutAddress.Length - 1, 1);
                                            }
                                            if (strCutAddress[strCutAddress.Length - 1] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                            {
                                                strCutAddress = strCutAddress.Remove(strCutAddress.Length - 1, 1);
                                            }
                                            // The sender is appended to strFrom without a "; "
                                            // separator. The From list below adds one whenever
                                            // strFrom already has text, so sender text read first
                                            // is followed by a separator.
                                            if (strEmailName.Length > 0)
                                            {
                                                strFrom = strFrom + strEmailName + Constants.GLOBAL_CONSTANTS_SPACE + Constants.GLOBAL_CONSTANTS_ANGLELEFTBRACKET + strCutAddress + Constants.GLOBAL_CONSTANTS_ANGLERIGHTBRACKET;
                                            }
                                            else
                                            {
                                                strFrom = strFrom + strCutAddress;
                                            }
                                            strSubCutAddress = strSubCutAddress.Remove(0, iEmailTypeIndex + Constants.GLOBAL_CONSTANTS_INT_5);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }

                                }
                                catch(Exception ex)
                                {
                                    // Failures in the sender parse are logged as RXF12 and leave
                                    // strFrom with whatever was appended before the failure.
                                    string strErr = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + strErr + " in VC.RXF12");
                                }

                            }
                        }
                        else if (strElement == "<OPFMessageCopyFromAddresses>")
                        {
                            // Reached after <OPFMessageCopyFromAddresses>. The same parse appends
                            // to strFrom, after any sender text; failures are logged as RXF14 for
                            // one child and RXF15 for the list.
                            strElement = string.Empty;
                            while (true)
                            {
                                try
                                {
                                    string strEmailNode = objReader.ReadOuterXml();
                                    if (strEmailNode.Length == 0)
                                    {
                                        break;
                                    }
                                    if (strEmailNode.IndexOf("<emailAddress", 0, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        try
                                        {
                                            string strCutAddress = string.Empty;
                                            string strSubCutAddress = strEmailNode;
                                            while (true)
                                            {
                                                int iEmailAddressIndex = strSubCutAddress.IndexOf("OPFContactEmailAddressAddress", 0, StringComparison.CurrentCultureIgnoreCase);
                                                int iEmailTypeIndex = strSubCutAddress.IndexOf("OPFContactEmailAddressType", 0, StringComparison.CurrentCultureIgnoreCase);
                                                if ((iEmailAddressIndex != -1) && (iEmailTypeIndex != -1))
                                                {
                                                    string strEmailName = "";
                                                    strCutAddress = strSubCutAddress.Substring(iEmailAddressIndex, iEmailTypeIndex - iEmailAddressIndex);
                                                    int iNameIndex = strCutAddress.IndexOf("OPFContactEmailAddressName", 0, StringComparison.CurrentCultureIgnoreCase);
                                                    if (iNameIndex != -1)
                                                    {
                                                        strEmailName = strCutAddress.Substring(iNameIndex, strCutAddress.Length - iNameIndex);
                                                        strEmailName = strEmailName.Replace("OPFContactEmailAddressName=", Constants.GLOBAL_CONSTANTS_EMPTY);
                                                        if (strEmailName[0] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                        {
                                                            strEmailName = strEmailName.Remove(0, 1);
                                                        }
                                                        if (strEmailName[strEmailName.Length - 1] == Constants.GLOBAL_CONSTANTS_SPACE[0])
                                                        {
                                                            strEmailName = strEmailName.Remove(strEmailName.Length - 1, 1);
                                                        }
                                                        if (strEmailName[strEmailName.Length - 1] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                        {
                                                            strEmailName = strEmailName.Remove(strEmailName.Length - 1, 1);
                                                        }
                                                        strCutAddress = strCutAddress.Remove(iNameIndex, strCutAddress.Length - iNameIndex);
                                                    }
                                                    strCutAddress = strCutAddress.Replace("OPFContactEmailAddressAddress=", Constants.GLOBAL_CONSTANTS_EMPTY);
                                                    if (strCutAddress[0] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                    {
                                                        strCutAddress = strCutAddress.Remove(0, 1);
                                                    }
                                                    if (strCutAddress[strCutAddress.Length - 1] == Constants.GLOBAL_CONSTANTS_SPACE[0])
                                                    {
                                                        strCutAddress = strCutAddress.Remove(strCutAddress.Length - 1, 1);
                                                    }
                                                    if (strCutAddress[strCutAddress.Length - 1] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                    {
                                                        strCutAddress = strCutAddress.Remove(strCutAddress.Length - 1, 1);
                                                    }
                                                    if (strFrom.Length > 0)
                                                    {
                                                        strFrom = strFrom + "; ";
                                                    }
                                                    if (strEmailName.Length > 0)
                                                    {
                                                        strFrom = strFrom + strEmailName + Constants.GLOBAL_CONSTANTS_SPACE + Constants.GLOBAL_CONSTANTS_ANGLELEFTBRACKET + strCutAddress + Constants.GLOBAL_CONSTANTS_ANGLERIGHTBRACKET;
                                                    }
                                                    else
                                                    {
                                                        strFrom = strFrom + strCutAddress;
                                                    }
                                                    strSubCutAddress = strSubCutAddress.Remove(0, iEmailTypeIndex + Constants.GLOBAL_CONSTANTS_INT_5);
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        catch(Exception ex)
                                        {
                                            string strErr = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + strErr + " in VC.RXF14");
                                        }

                                    }
                                }
                                catch(Exception ex)
                                {
                                    string strErr = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + strErr + " in VC.RXF15");
                                    break;
                                }
                            }
                        }
                        else if (strElement == "<OPFMessageCopyAttachmentList>")
                        {
                            // Reached after <OPFMessageCopyAttachmentList>. Each child's raw
                            // markup is cut at attribute names to fill the three attachment lists.
                            strElement = string.Empty;
                            while (true)
                            {
                                try
                                {
                                    string strAttachmentNode = objReader.ReadOuterXml();
                                    if (strAttachmentNode.Length == 0)
                                    {
                                        break;
                                    }
                                    // Only children beginning with <messageAttachment are parsed.
                                    // Because the test requires index 0, the first pass below
                                    // starts its cut at index 0.
                                    if (strAttachmentNode.IndexOf("<messageAttachment", 0, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        try
                                        {
                                            string strCutAttachment = string.Empty;
                                            string strSubCutAttachment = strAttachmentNode;
                                            while (true)
                                            {
                                                // Each pass takes the text from <messageAttachment
                                                // up to its closing tag. The cut holds the start tag
                                                // with its attributes and any content, but not the
                                                // closing tag itself.
                                                int iAttachmentIndex = strSubCutAttachment.IndexOf("<messageAttachment", 0, StringComparison.CurrentCultureIgnoreCase);
                                                int iAttachmentEndIndex = strSubCutAttachment.IndexOf("</messageAttachment>", 0, StringComparison.CurrentCultureIgnoreCase);
                                                if ((iAttachmentIndex != -1) && (iAttachmentEndIndex != -1))
                                                {
                                                    string strContentID = "";
                                                    strCutAttachment = strSubCutAttachment.Substring(iAttachmentIndex, iAttachmentEndIndex - iAttachmentIndex);
                                                    int iAttrIndex = strCutAttachment.IndexOf("OPFAttachmentContentID", 0, StringComparison.CurrentCultureIgnoreCase);
                                                    if (iAttrIndex != -1)
                                                    {
                                                        // The end marker is looked up in
                                                        // strSubCutAttachment, but the substring is taken
                                                        // from strCutAttachment. In the first pass the two
                                                        // strings start at the same position, so the indices
                                                        // line up.
                                                        int iAttrEndIndex = strSubCutAttachment.IndexOf("OPFAttachmentContentType", 0, StringComparison.CurrentCultureIgnoreCase);
                                                        if (iAttrEndIndex != -1)
                                                        {
                                                            // The content id runs from its attribute name up to
                                                            // OPFAttachmentContentType, so that attribute must
                                                            // come after the id. The same quote, space and quote
                                                            // trims follow.
                                                            strContentID = strCutAttachment.Substring(iAttrIndex, iAttrEndIndex - iAttrIndex);
                                                            strContentID = strContentID.Replace("OPFAttachmentContentID=", Constants.GLOBAL_CONSTANTS_EMPTY);
                                                            if (strContentID[0] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                            {
                                                                strContentID = strContentID.Remove(0, 1);
                                                            }
                                                            if (strContentID[strContentID.Length - 1] == Constants.GLOBAL_CONSTANTS_SPACE[0])
                                                            {
                                                                strContentID = strContentID.Remove(strContentID.Length - 1, 1);
                                                            }
                                                            if (strContentID[strContentID.Length - 1] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                            {
                                                                strContentID = strContentID.Remove(strContentID.Length - 1, 1);
                                                            }
                                                            // A content id is added only when both attribute
                                                            // names are found.
                                                            ContentIDList.Add(strContentID);
                                                        }
                                                    }
                                                    string strName = string.Empty;
                                                    iAttrIndex = strCutAttachment.IndexOf("OPFAttachmentName", 0, StringComparison.CurrentCultureIgnoreCase);
                                                    if (iAttrIndex != -1)
                                                    {
                                                        // The name runs up to OPFAttachmentURL, so the Name
                                                        // attribute is expected before URL.
                                                        int iAttrEndIndex = strSubCutAttachment.IndexOf("OPFAttachmentURL", 0, StringComparison.CurrentCultureIgnoreCase);
                                                        if (iAttrEndIndex != -1)
                                                        {
                                                            strName = strCutAttachment.Substring(iAttrIndex, iAttrEndIndex - iAttrIndex);
                                                            strName = strName.Replace("OPFAttachmentName=", Constants.GLOBAL_CONSTANTS_EMPTY);
                                                            if (strName[0] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                            {
                                                                strName = strName.Remove(0, 1);
                                                            }
                                                            if (strName[strName.Length - 1] == Constants.GLOBAL_CONSTANTS_SPACE[0])
                                                            {
                                                                strName = strName.Remove(strName.Length - 1, 1);
                                                            }
                                                            if (strName[strName.Length - 1] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                            {
                                                                strName = strName.Remove(strName.Length - 1, 1);
                                                            }
                                                            // Names are stored as written. Entity escapes and
                                                            // any folder part are dealt with later, when files
                                                            // are copied.
                                                            AttachmentNameList.Add(strName);
                                                            // When this attachment had no content id,
                                                            // ContentIDList is one entry shorter than
                                                            // AttachmentNameList. The empty entry restores the
                                                            // pairing, so ContentIDList[i] belongs to
                                                            // AttachmentNameList[i].
                                                            if (ContentIDList.Count != AttachmentNameList.Count) //if no content id
                                                            {
                                                                ContentIDList.Add("");
                                                            }
                                                        }
                                                    }
                                                    // The URL runs from its attribute name to the end of
                                                    // the cut. After the prefix is removed, one leading
                                                    // DOUBLEQUOTES character, then a trailing
                                                    // GREATERTHAN character, then a trailing
                                                    // DOUBLEQUOTES character are stripped. strContentID
                                                    // is reused here to hold the URL text.
                                                    iAttrIndex = strCutAttachment.IndexOf("OPFAttachmentURL", 0, StringComparison.CurrentCultureIgnoreCase);
                                                    if (iAttrIndex != -1)
                                                    {
                                                        strContentID = strCutAttachment.Substring(iAttrIndex, strCutAttachment.Length - iAttrIndex);
                                                        strContentID = strContentID.Replace("OPFAttachmentURL=", Constants.GLOBAL_CONSTANTS_EMPTY);
                                                        if(strContentID[0]== Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                        {
                                                            strContentID = strContentID.Remove(0, 1);
                                                        }
                                                        if(strContentID[strContentID.Length-1]==Constants.GLOBAL_CONSTANTS_GREATERTHAN[0])
                                                        {
                                                            strContentID = strContentID.Remove(strContentID.Length - 1, 1);
                                                        }
                                                        if (strContentID[strContentID.Length - 1] == Constants.GLOBAL_CONSTANTS_DOUBLEQUOTES[0])
                                                        {
                                                            strContentID = strContentID.Remove(strContentID.Length - 1, 1);
                                                        }
                                                        // URLs are added whether or not a name was found.
                                                        // The copy loop reads AttachmentURLList[i] next to
                                                        // AttachmentNameList[i], which pairs them correctly
                                                        // when every attachment carries both Name and URL.
                                                        AttachmentURLList.Add(strContentID);
                                                    }
                                                    // Removes text through the start of the closing tag
                                                    // plus GLOBAL_CONSTANTS_INT_5 characters, so the
                                                    // next pass finds the following closing tag, or ends
                                                    // when none is left.
                                                    strSubCutAttachment = strSubCutAttachment.Remove(0,iAttachmentEndIndex+Constants.GLOBAL_CONSTANTS_INT_5);
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        
                                        catch(Exception ex)
                                        {
                                            string strErr = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + strErr + " in VC.RXF17");
                                        }
                                    }
                                }
                                
                                catch(Exception ex)
                                {
                                    string strErr = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + strErr + " in VC.RXF18");
                                    break;
                                }
                            }
                        }
                        // Records the tag under which the next node will be judged. After a list
                        // branch, the reader has already moved past the list's children, so Name
                        // and NodeType describe wherever it stopped.
                        strElement = "<" + objReader.Name + ">";
                        strData = strData + "<" + objReader.Name + ">";

                        // This can only be true after a list branch has moved the reader onto an
                        // end tag, usually the list's own closing tag. The end tag is recorded
                        // here because the next Read moves past it before the EndElement case
                        // could see it.
                        if (objReader.NodeType == XmlNodeType.EndElement)
                        {
                            strElement = "</" + objReader.Name + ">";
                            strData = strData + "</" + objReader.Name + ">";
                        }
                        break;

                    // Text takes its meaning from the tag recorded last. With the reader's default
                    // whitespace handling, whitespace-only nodes come back as Whitespace rather
                    // than Text, so indentation does not overwrite these fields. CDATA sections
                    // are a separate node type and are not captured.
                    case XmlNodeType.Text:
                        strData = strData + objReader.Value;
                        // A later text node under the same tag replaces the earlier value; for
                        // example, text split by a comment keeps only its last part.
                        if (strElement == "<OPFMessageCopySubject>")
                        {
                            strSubject = objReader.Value;
                        }
                        else if (strElement == "<OPFMessageCopyModDate>")
                        {
                            strLastModified = objReader.Value;
                        }
                        else if (strElement == "<OPFMessageCopySentTime>")
                        {
                            strSent = objReader.Value;
                        }
                        else if (strElement == "<OPFMessageCopyReceivedTime>")
                        {
                            strReceived = objReader.Value;
                        }
                        else if (strElement == "<OPFMessageCopyBody>")
                        {
                            // The body comes from one text node, whose predefined entities the
                            // reader has already expanded, unlike the raw markup parsed for
                            // addresses and attachments.
                            strBody = objReader.Value;
                        }
                        else if (strElement == "<OPFMessageGetHasHTML>")
                        {
                            // Only the start of this flag is checked later, when the body is
                            // assigned.
                            strHasHtml = objReader.Value;
                        }
                        else if (strElement == "<OPFMessageGetIsRead>")
                        {
                            strRead = objReader.Value;
                        }
                       
                        break;

                    // Recording the closing tag means text that follows it is not stored in that
                    // element's field.
                    case XmlNodeType.EndElement:
                        strElement = "</" + objReader.Name + ">";
                        strData = strData + "</" + objReader.Name + ">";
                        break;
                }
                }
                catch(Exception ex)
                {
                    string strErr = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + strErr + " in VC.RXF25");
                }
            }
            objReader.Close();
            // The message is built only after the whole file is read, because the body rewrite and
            // the attachment step need every list and field complete.
            MailMessage msgMessage = new MailMessage();
            try
            {
                // Assigning a string relies on Aspose.Email converting it to a MailAddress. When
                // that throws, a placeholder sender named Unknown is used instead, so the row
                // below has a sender to show.
                msgMessage.From = strFrom;
            }
            catch(Exception ex)
            {
                msgMessage.From = new MailAddress("unknown@unknown.com ", "Unknown", false);
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.RXF26");
            }
            try
            {
                // To, CC and Bcc are converted from strings the same way. A failure leaves that
                // field as the new message had it and is only logged.
                msgMessage.To = strTo;
            }
            catch(Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.RXF27");
            }
            try
            {
                msgMessage.CC = strCC;
            }
            catch(Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.RXF28");
            }
            try
            {
                msgMessage.Bcc = strBCC;
            }
            catch(Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.RXF29");
            }
            try
            {
                // The subject is the last text seen under <OPFMessageCopySubject>, and empty when
                // that element is missing.
                msgMessage.Subject = strSubject;
            }
            catch(Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.RXF30");
            }
            
            // Rewrites inline references. Every occurrence of an attachment's content id in the
            // body is replaced by that attachment's name. For example, for a qualifying name, an
            // id img1@x paired with photo.png turns src="cid:img1@x" into src="cid:photo.png", and
            // the next step leaves src="photo.png".
            for (int i = 0; i < AttachmentNameList.Count; i++)
            {
                try
                {
                    string AttachmentName = string.Empty;
                    try
                    {
                        // A name qualifies only when it contains the DOT_CHAR constant. Otherwise
                        // AttachmentName stays empty and no replacement is made.
                        if (AttachmentNameList[i].LastIndexOf(Constants.GLOBAL_CONSTANTS_DOT_CHAR[0]) != -1)
                        {
                            AttachmentName = AttachmentNameList[i].ToString();
                        }
                    }
                    catch(Exception ex)
                    {
                        AttachmentName = string.Empty;
                        string strErr = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strErr + " in VC.RXF31");
                    }
                    string cid = string.Empty;
                    try
                    {
                        // An index past the end of ContentIDList throws and is logged as RXF32.
                        // cid then stays empty, so this attachment's replacement is skipped.
                        cid = ContentIDList[i];
                    }
                    catch(Exception ex)
                    {
                        string strErr = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strErr + " in VC.RXF32");
                    }
                    // Both lengths are compared with GLOBAL_CONSTANTS_INT_0. An empty id passed to
                    // String.Replace would throw, and an empty name would erase the reference.
                    if (cid.Length > Constants.GLOBAL_CONSTANTS_INT_0 && AttachmentName.Length > Constants.GLOBAL_CONSTANTS_INT_0)
                    {
                        strBody = strBody.Replace(cid, AttachmentName);
                    }
                }
                catch(Exception ex)
                {
                    string strErr = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + strErr + " in VC.RXF33");
                }
            }
            bool bInlineAttachment = false;
            try
            {
                string strInlinetag = "cid:";
                // Finding cid:, compared case-insensitively, marks the message as having inline
                // attachments. Each stored attachment then also gets a copy in the temporary
                // folder.
                if (strBody.IndexOf(strInlinetag, Constants.GLOBAL_CONSTANTS_INT_0, StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    bInlineAttachment = true;
                    // Replace matches case-sensitively, so only the lower-case cid: prefix is
                    // removed. References are left pointing at the bare names written above.
                    strBody = strBody.Replace("cid:",Constants.GLOBAL_CONSTANTS_EMPTY);
                }  
            }
            catch(Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.RXF34");
            }
            
            try
            {
                // Compares the first GLOBAL_CONSTANTS_INT_1 characters of the flag with "1". A
                // flag shorter than that makes Substring throw; the catch then sets the plain body
                // to empty, and the collected body text is not used.
                if (strHasHtml.Substring(0, Constants.GLOBAL_CONSTANTS_INT_1) == "1")
                {
                    msgMessage.HtmlBody = strBody;
                }
                else
                {
                    msgMessage.Body = strBody;
                }
            }
            catch(Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.RXF35");
                msgMessage.Body = "";
            }
            
            
            try
            {
                // With bWriteTime false, the date comes from the received time when present,
                // otherwise the sent time, otherwise the last-modified time. Each is parsed with
                // the current culture and treated as UTC. Text that parses to a Local-kind value,
                // such as one ending in Z, makes ConvertTimeFromUtc throw and goes to the catch.
                if((bWriteTime == true) && (strSent.Length > 0))
                {
                    TimeZone currentTimeZone = TimeZone.CurrentTimeZone;
                    
                    DateTime ConvertedSentDateTime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strSent), TimeZoneInfo.Local);
                    msgMessage.Date= ConvertedSentDateTime;
                }
                else if(strReceived.Length > 0)
                {
                    TimeZone currentTimeZone = TimeZone.CurrentTimeZone;
                    
                    // The received time wins whenever it has text, whether or not a sent time was
                    // also read.
                    DateTime ConvertedReceivedDateTime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strReceived), TimeZoneInfo.Local);
                    msgMessage.Date = ConvertedReceivedDateTime;
                }
                else if (strReceived.Length==0 &&strSent.Length>Constants.GLOBAL_CONSTANTS_INT_0)
                {
                    TimeZone currentTimeZone = TimeZone.CurrentTimeZone;
                    // The sent time is used only when no received time was read.
                    DateTime ConvertedSentDateTime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strSent), TimeZoneInfo.Local);
                    msgMessage.Date = ConvertedSentDateTime;
                }
                else
                {
                    TimeZone currentTimeZone = TimeZone.CurrentTimeZone;
                    // Last resort. An empty modification date makes Convert.ToDateTime throw a
                    // FormatException; in the catch, TryParse also fails and the date keeps the
                    // new message's value.
                    DateTime ConvertedLastModifiedDateTime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strLastModified), TimeZoneInfo.Local);
                    msgMessage.Date = ConvertedLastModifiedDateTime;
                }
            }
            catch(Exception ex)
            {
                // The fallback uses the last-modified text unconverted, even when a received or
                // sent time was present. When that text does not parse either, the date is left
                // as it was.
                msgMessage.Date = DateTime.TryParse(strLastModified, out DateTime lastModifiedDate) ? lastModifiedDate : msgMessage.Date;
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.RXF36");
            }
            // SentDate is used only for the table row. When strSent is empty or does not parse, as
            // for a draft, the row shows the message's date instead.
            DateTime SentDate;
            try
            {
                // The sent text is converted separately from the date chosen above, so the row's
                // sent column can differ from its date column.
                SentDate = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(strSent), TimeZoneInfo.Local);
            }
            catch(Exception ex)
            {
                // The fallback reads the sent text without the UTC conversion, and uses the
                // message date when that also fails.
                SentDate = DateTime.TryParse(strSent, out DateTime sentDate) ? sentDate : msgMessage.Date;
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.RXF3601");
            }
            // The row's attachment column starts as the FALSE_SMALL constant and becomes
            // TRUE_SMALL once any stored file is found and attached.
            string strAttachmentExists = Constants.GLOBAL_CONSTANTS_FALSE_SMALL;
            try
            {
                string strAttachmentFolder = string.Empty;
                // Attachment files are looked for in a com.microsoft.__Attachments folder: the
                // part of strPath before its last FORWARDSLASH character, followed by that folder
                // name. If strPath has no such character, the folder stays empty and the paths
                // built below start with the separator.
                int iLastIndex = strPath.LastIndexOf(Constants.GLOBAL_CONSTANTS_FORWARDSLASH[0]);
                if(iLastIndex!=-1)
                {
                    strAttachmentFolder = strPath.Substring(0, iLastIndex);
                    strAttachmentFolder = strAttachmentFolder + "/com.microsoft.__Attachments";
                }
                // For each attachment: choose a display file name, find the stored file from the
                // last segment of the URL, copy it under the display name and attach the copy. A
                // failure for one attachment is logged as RXF42, and the others still run.
                for (int i = 0; i < AttachmentNameList.Count; i++)
                {
                    try
                    {
                        string strAttachmentFileName = string.Empty;
                        try
                        {
                            try
                            {
                                // The attachment name is used when it contains DOT_CHAR. Otherwise
                                // the content id at the same index is used instead.
                                if (AttachmentNameList[i].LastIndexOf(Constants.GLOBAL_CONSTANTS_DOT_CHAR[0]) != -1)
                                {
                                    strAttachmentFileName = AttachmentNameList[i].ToString();
                                }
                            }
                            catch(Exception ex)
                            {
                                strAttachmentFileName = string.Empty;
                                string strErr = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + strErr + " in VC.RXF38");
                            }
                            if (strAttachmentFileName == string.Empty)
                            {
                                strAttachmentFileName = ContentIDList[i];
                                // The name is taken back only if the id lacks DOT_CHAR while the
                                // name has it.
                                if ((strAttachmentFileName.LastIndexOf(Constants.GLOBAL_CONSTANTS_DOT_CHAR[0]) == -1) && (AttachmentNameList[i].ToString().LastIndexOf(Constants.GLOBAL_CONSTANTS_DOT_CHAR[0]) != -1))
                                {
                                    strAttachmentFileName = AttachmentNameList[i].ToString();
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            // If reading the content id throws, the raw name is used even without
                            // DOT_CHAR.
                            strAttachmentFileName = AttachmentNameList[i].ToString();
                            string strErr = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + strErr + " in VC.RXF39");
                        }
                        // Keeps only the text after the last FORWARDSLASH, so a name with a folder
                        // part is reduced to its file name before it is joined to the attachment
                        // folder.
                        int AttachmentPathLastIndex = strAttachmentFileName.LastIndexOf(Constants.GLOBAL_CONSTANTS_FORWARDSLASH, StringComparison.CurrentCulture);
                        if (AttachmentPathLastIndex != -1)
                        {
                            int iAttachmentLength = strAttachmentFileName.Length;
                            // Start and length are both offset by GLOBAL_CONSTANTS_INT_1 from the
                            // slash index, so the slice runs to the end of the name.
                            strAttachmentFileName = strAttachmentFileName.Substring(AttachmentPathLastIndex+Constants.GLOBAL_CONSTANTS_INT_1, iAttachmentLength-AttachmentPathLastIndex-Constants.GLOBAL_CONSTANTS_INT_1);
                        }
                        // The copy is written into the same attachment folder under the display
                        // name.
                        string strCopyPath = strAttachmentFolder + Constants.GLOBAL_CONSTANTS_FORWARDSLASH + strAttachmentFileName;
                        string strStoredFileName = string.Empty;
                        // The stored file is named by the last segment of the URL. The URL was cut
                        // from raw markup instead of being read as an attribute value, so entity
                        // escapes are still in it. A URL without FORWARDSLASH leaves the stored
                        // name empty.
                        int iURLSlashIndex = AttachmentURLList[i].LastIndexOf(Constants.GLOBAL_CONSTANTS_FORWARDSLASH[0]);
                        if (iURLSlashIndex != -1)
                        {
                            strStoredFileName = AttachmentURLList[i].Substring(iURLSlashIndex+Constants.GLOBAL_CONSTANTS_INT_1);
                            // Decodes &lt;, &gt; and &amp;, with &amp; last, so an escaped
                            // "&amp;lt;" becomes "&lt;" and not "<". Other escapes, such as
                            // numeric ones, stay as written.
                            strStoredFileName = strStoredFileName.Replace("&lt;", "<");
                            strStoredFileName = strStoredFileName.Replace("&gt;", ">");
                            strStoredFileName = strStoredFileName.Replace("&amp;", "&");
                        }
                        // With an empty stored name, this path names the folder itself.
                        // File.Exists returns false for a directory, so the attachment is skipped.
                        string strStoredFilePath = strAttachmentFolder + Constants.GLOBAL_CONSTANTS_FORWARDSLASH + strStoredFileName;
                        if (File.Exists(strStoredFilePath) == true)
                        {
                            // The copy overwrites any file already there with the display name.
                            File.Copy(strStoredFilePath, strCopyPath, true);
                            if(bInlineAttachment == true)
                            {
                                try
                                {
                                    // The inline copy goes to PDS_WizardTemp under the system temp
                                    // path, with the same file name as the copy beside the export.
                                    // File.Copy does not create folders, so if PDS_WizardTemp is
                                    // missing the copy throws and is logged as RXF41 without
                                    // stopping this attachment.
                                    string strInlineImagePath = Path.GetTempPath();
                                    // Adds FORWARDSLASH only when the end of the temp path differs
                                    // from it, so there is no doubled separator before
                                    // PDS_WizardTemp.
                                    if (strInlineImagePath.Substring(strInlineImagePath.Length - Constants.GLOBAL_CONSTANTS_INT_1, Constants.GLOBAL_CONSTANTS_INT_1) != Constants.GLOBAL_CONSTANTS_FORWARDSLASH)
                                    {
                                        strInlineImagePath = strInlineImagePath + Constants.GLOBAL_CONSTANTS_FORWARDSLASH;
                                    }
                                    strInlineImagePath = strInlineImagePath + "PDS_WizardTemp";
                                    strInlineImagePath = strInlineImagePath + Constants.GLOBAL_CONSTANTS_FORWARDSLASH + strAttachmentFileName;
                                    File.Copy(strStoredFilePath, strInlineImagePath, true);
                                }
                                catch(Exception ex)
                                {
                                    string strErr = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + strErr + " in VC.RXF41");
                                }
                            }
                            // Set only after a stored file was found and copied, so a message
                            // whose files are all missing shows no attachment.
                            strAttachmentExists = Constants.GLOBAL_CONSTANTS_TRUE_SMALL;
                            // The attachment is made from the copy, the file that bears the
                            // display name, not from the stored file.
                            msgMessage.Attachments.Add(new Attachment(strCopyPath));
                        }
                    }
                    catch(Exception ex)
                    {
                        string strErr = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strErr + " in VC.RXF42");
                    }
                }
            }
            catch(Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.RXF44");
            }
            try
            {
                msgMessage.IsDraft = false;
                MsgSaveOptions msgSaveOptions = new MsgSaveOptions(MailMessageSaveType.OutlookMessageFormatUnicode);
                msgSaveOptions.PreserveOriginalDates = true;
                // The row takes the attachment flag, sender, recipients, subject, the separately
                // converted sent time, the message date, and the message itself. A failure here,
                // for example in a ToString call, means no row is added; it is logged as RXF45,
                // and the method still returns 0.
                tableDataSourceObj.TableList.Add(new Table(strAttachmentExists, msgMessage.From.ToString(), msgMessage.To.ToString(), msgMessage.Subject, SentDate.ToString(), msgMessage.Date.ToString(), 1,msgMessage,null,null));
                BeginInvokeOnMainThread(delegate
                {
                    // Only the refresh is queued on the main thread. The row was added to
                    // TableList on the calling thread just before.
                    RefreshTable();
                });
            }
            catch(Exception ex)
            {
                string strErr = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErr + " in VC.RXF45");
            }
                // 0 means the file was read as a message, whether or not its row was added.
                return Constants.GLOBAL_CONSTANTS_INT_0;
        }
    }
}
