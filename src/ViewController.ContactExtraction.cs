/*
 * Converts an XML export of contacts and contact groups into vCard text and then, through the
 * Aspose.Email MAPI classes, into a MailMessage handed back to the caller by reference.
 * ReadContactToMessage reads the XML with a forward-only reader and keeps the most recent tag in
 * lastTag, so each text node is stored in the local variable chosen by the tag just before it. A
 * group or contact start tag resets the collected values, and the matching end tag produces
 * output: a group's members are appended as vCards to a file named after the group in a temp
 * subfolder, and a contact becomes a vCard that is written to disk, loaded as a MapiContact,
 * round-tripped through MSG in memory and converted. Failures are logged with short location codes
 * and mostly swallowed, so reading carries on.
 */
using System;
using Foundation;
using AppKit;
using System.IO;
using Aspose.Email;
using Aspose.Email.Mapi;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;



namespace MsgViewer
{
    public partial class ViewController : NSViewController
    {
        #region Contacts, Entourage Functions

        /// <summary>
        /// Reads the XML file at strPath and sets mailMessage from the contacts it finds. Because
        /// the assignment happens at every contact end tag that converts, a file with several
        /// contacts leaves mailMessage holding the last one that converted. If no contact converts,
        /// or strPath does not exist, mailMessage keeps whatever the caller passed in. Group output
        /// is a side effect on disk and never touches mailMessage. The working folder is prepared
        /// and the scratch file is deleted before the existence check, so they happen even for a
        /// missing input file.
        /// </summary>
        public void ReadContactToMessage(string strPath, ref MailMessage mailMessage)
        {
            // All vCard files this method writes live in one subfolder of the system temp path.
            // The scratch file, the per-contact files and the group files are all placed there.
            string vCardPath = Path.GetTempPath();

            // Adds a trailing slash when the temp path lacks one, so "/tmp" becomes "/tmp/" before
            // the subfolder name is appended and the two do not run together.
            if (vCardPath.Substring(vCardPath.Length - 1, 1) != "/")
                vCardPath += "/";

            // This fixed subfolder is the same one the group files use further down, where it is
            // rebuilt from Path.GetTempPath().
            vCardPath += @"TalsaTix/OLMViewer/";   // set path to save vcf files

            string vcfFolderPath;
            // Creating a folder that already exists does nothing. Any failure here is only logged,
            // and processing goes on. A later write into the missing folder then fails inside its
            // own catch block.
            try
            {
                Directory.CreateDirectory(vCardPath);
            }
            catch (Exception ex)
            {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.RC101");
            }

            // Keeps the folder path, with its trailing slash, before a file name is appended. The
            // per-contact vCard file is built from this copy.
            vcfFolderPath = vCardPath;

            // tempVcf.vcf is a scratch file that every contact overwrites. Deleting it first means
            // that, after this call, it holds only what this run wrote, or is absent when no
            // contact was written.
            vCardPath += "tempVcf" + ".vcf";
            if (File.Exists(vCardPath))
                File.Delete(vCardPath);

            // Without the input file, nothing below runs and the method returns with mailMessage
            // unchanged.
            if (File.Exists(strPath))
            {
                try
                {
                    try
                    {
                        // These two lists are parallel: index i of the names belongs with index i
                        // of the emails. Both are filled one pair at a time and cleared together
                        // at each group start tag.
                        List<string> grpMemberNames = new List<string>();  // per group master copy
                        List<string> grpMemberEmails = new List<string>();      // per group master copy

                        // One variable per supported property. The Text case fills them, a contact
                        // start tag resets them, and the contact end tag reads them to build the
                        // vCard. groupName follows the same pattern for groups.
                        string groupName = string.Empty;
                        string birthday = string.Empty;
                        string businessCity = string.Empty;
                        string businessFax = string.Empty;
                        string businessHomePage = string.Empty;
                        string businessPhone = string.Empty;
                        string businessStreet = string.Empty;
                        string businessZip = string.Empty;

                        string cellPhone = string.Empty;
                        string company = string.Empty;
                        string department = string.Empty;
                        string email_Address = string.Empty;

                        string firstName = string.Empty;

                        string homeCity = string.Empty;
                        string homeCountry = string.Empty;
                        string homePhone = string.Empty;
                        string homeState = string.Empty;
                        string homeStreet = string.Empty;
                        string homeWebPage = string.Empty;
                        string homeZip = string.Empty;

                        string lastName = string.Empty;
                        string middleName = string.Empty;
                        string nameSuffix = string.Empty;
                        string notes = string.Empty;
                        string otherFax = string.Empty;
                        string otherPhone = string.Empty;

                        string title = string.Empty;
                        string businessCountry = string.Empty;
                        string businessState = string.Empty;
                        string businessTitle = string.Empty;
                        string nickName = string.Empty;
                        string anniversary = string.Empty;

                        using XmlTextReader reader = new XmlTextReader(strPath);
                        // With no resolver, the reader does not fetch external resources, such as
                        // a DTD referenced by the file, while parsing.
                        reader.XmlResolver = null;
                        // Holds "<name>" after a start tag or "</name>" after an end tag. The Text
                        // case matches only exact start-tag strings, so a text value is stored
                        // only when it directly follows its element's start tag with no other
                        // element or end tag in between.
                        string lastTag = string.Empty;

                        // Each Read moves to the next node in document order, so the cases below
                        // see start tags, text and end tags in the sequence they appear in the
                        // file.
                        while (reader.Read())
                        {
                            try
                            {
                                try
                                {
                                    // Ends reading at the first node, not named contacts or
                                    // groups, that the reader reports at line position 2. For an
                                    // element written at the very start of a line, that position
                                    // is the character right after the "<". A name check that
                                    // throws is only logged, and the node is still processed.
                                    if ((reader.Name != "contacts" && reader.Name != "groups") && reader.LinePosition == 2)
                                    {
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string msg = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + msg + " in VC.RFS022");
                                }

                                // Only start tags, text and end tags are handled. Whitespace,
                                // comments, CDATA and declarations are different node types and
                                // pass through without changing lastTag or any stored value.
                                switch (reader.NodeType)
                                {
                                    case XmlNodeType.Element:
                                    {
                                        // A group start tag drops the member lists and the name
                                        // left from the previous group, so each group's file gets
                                        // only its own members.
                                        if (reader.Name == "group")  // xml element <group is group name
                                        {
                                            grpMemberNames.Clear();
                                            grpMemberEmails.Clear();

                                            groupName = string.Empty;
                                        }
                                        else if (reader.Name == "contact") // xml element <contact> is contact card
                                        {
                                            // clear vars

                                            birthday = string.Empty;
                                            // Every contact field is reset at each contact start
                                            // tag, birthday included. Without this, a value from
                                            // the previous contact would carry into this one
                                            // whenever this contact lacks that element.
                                            businessCity = string.Empty;
                                            businessFax = string.Empty;
                                            businessHomePage = string.Empty;
                                            businessPhone = string.Empty;
                                            businessStreet = string.Empty;
                                            businessZip = string.Empty;

                                            cellPhone = string.Empty;
                                            company = string.Empty;
                                            department = string.Empty;
                                            email_Address = string.Empty;

                                            firstName = string.Empty;

                                            homeCity = string.Empty;
                                            homeCountry = string.Empty;
                                            homePhone = string.Empty;
                                            homeState = string.Empty;
                                            homeStreet = string.Empty;
                                            homeWebPage = string.Empty;
                                            homeZip = string.Empty;

                                            lastName = string.Empty;
                                            middleName = string.Empty;
                                            nameSuffix = string.Empty;
                                            notes = string.Empty;
                                            otherFax = string.Empty;
                                            otherPhone = string.Empty;

                                            title = string.Empty;
                                            businessCountry = string.Empty;
                                            businessState = string.Empty;
                                            businessTitle = string.Empty;
                                            nickName = string.Empty;
                                            anniversary = string.Empty;
                                        }


                                        // read group member names and email

                                        if (lastTag == @"<OPFGroupCopyMemberList>")
                                        {
                                            // This runs on the first element after
                                            // <OPFGroupCopyMemberList>, because lastTag still
                                            // holds that previous start tag. Clearing it keeps the
                                            // block from running again on the next element.
                                            lastTag = string.Empty;

                                            // Pulls the member list's child elements one at a
                                            // time. Each pass reads a complete element, including
                                            // its attributes, as one markup string.
                                            while (true)
                                            {
                                                try
                                                {
                                                    // ReadOuterXml returns the whole markup of the
                                                    // element the reader is on and moves past it. It
                                                    // returns an empty string when the reader is not on
                                                    // an element, and that empty result is the only way
                                                    // this loop ends.
                                                    string result = reader.ReadOuterXml();  // next xml tag element
                                                    if (result.Length == 0)
                                                    {
                                                        break;
                                                    }

                                                    // Only markup that starts with "<emailAddress" is
                                                    // parsed. Any other element has already been
                                                    // consumed by the read and is skipped.
                                                    if (result.IndexOf(@"<emailAddress", 0) == 0)
                                                    {
                                                        try
                                                        {
                                                            // The attributes are taken from the raw markup by
                                                            // string search rather than through the reader's
                                                            // attribute API, so the code depends on the
                                                            // attribute names and on their order: address first,
                                                            // then name, then type.
                                                            string tmpEmailAdr = string.Empty;
                                                            string remainingXml = result;

                                                            // Handles every address/type pair in the markup.
                                                            // Each pass removes the part it consumed, and the
                                                            // loop stops when no further pair is found.
                                                            while (true)
                                                            {
                                                                int addressIdx = remainingXml.IndexOf(@"OPFContactEmailAddressAddress");
                                                                // The search for the Type attribute starts just
                                                                // after the address position, so it finds the Type
                                                                // that follows this address. When either index is
                                                                // -1, the pair is incomplete and parsing of this
                                                                // element stops.
                                                                int typeIdx = remainingXml.IndexOf(@"OPFContactEmailAddressType", addressIdx + 1);
                                                                if ((addressIdx == -1) || (typeIdx == -1))
                                                                    break;

                                                                string nameStr = "";
                                                                tmpEmailAdr = remainingXml.Substring(addressIdx, typeIdx - addressIdx);

                                                                // The name, when present, lies between the address
                                                                // and the type, so it forms the tail of the segment.
                                                                // That tail is split off before the address is
                                                                // cleaned.
                                                                int nameIdx = tmpEmailAdr.IndexOf(@"OPFContactEmailAddressName");
                                                                if (nameIdx != -1)
                                                                {
                                                                    // In the example the tail is
                                                                    // OPFContactEmailAddressName="Ann" with its trailing
                                                                    // space. Removing the attribute prefix, the leading
                                                                    // quote, one trailing space and the trailing quote
                                                                    // leaves Ann.
                                                                    nameStr = tmpEmailAdr.Substring(nameIdx, tmpEmailAdr.Length - nameIdx);  // get name

                                                                    nameStr = nameStr.Replace("OPFContactEmailAddressName=", "");
                                                                    // An empty value makes one of these index reads
                                                                    // throw. The catch below logs it, and parsing of the
                                                                    // rest of this element ends.
                                                                    if (nameStr[0] == '"')
                                                                        nameStr = nameStr.Remove(0, 1);

                                                                    // Only one trailing space and one trailing quote are
                                                                    // removed, which matches one space between
                                                                    // attributes. Any further whitespace stays in the
                                                                    // value.
                                                                    if (nameStr[nameStr.Length - 1] == ' ')
                                                                        nameStr = nameStr.Remove(nameStr.Length - 1, 1);

                                                                    if (nameStr[nameStr.Length - 1] == '"')
                                                                        nameStr = nameStr.Remove(nameStr.Length - 1, 1);

                                                                    // Cuts the name off the segment so that only the
                                                                    // address attribute is left for the steps below.
                                                                    tmpEmailAdr = tmpEmailAdr.Remove(nameIdx, tmpEmailAdr.Length - nameIdx);  // remove name
                                                                }
                                                                // Every entry adds a name, empty when it has none, so
                                                                // the names stay paired with the emails.
                                                                grpMemberNames.Add(nameStr);

                                                                tmpEmailAdr = tmpEmailAdr.Replace(@"OPFContactEmailAddressAddress=", "");
                                                                if (tmpEmailAdr[0] == '"')
                                                                    tmpEmailAdr = tmpEmailAdr.Remove(0, 1);

                                                                if (tmpEmailAdr[tmpEmailAdr.Length - 1] == ' ')
                                                                    tmpEmailAdr = tmpEmailAdr.Remove(tmpEmailAdr.Length - 1, 1);

                                                                if (tmpEmailAdr[tmpEmailAdr.Length - 1] == '"')
                                                                    tmpEmailAdr = tmpEmailAdr.Remove(tmpEmailAdr.Length - 1, 1);

                                                                // save email addresses to List<string>
                                                                string addressStr = tmpEmailAdr;

                                                                // The address is added even when it ends up empty.
                                                                // This keeps the count in step with the names list,
                                                                // and the group writer later skips the EMAIL line
                                                                // for an empty address.
                                                                grpMemberEmails.Add(addressStr);
                                                                // Drops everything up to and including the first
                                                                // five characters of the Type attribute name. The
                                                                // next IndexOf therefore lands on the following
                                                                // address instead of finding this one again.
                                                                remainingXml = remainingXml.Remove(0, typeIdx + 5);  // remove value
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string msg = string.Format("{0} exception caught", ex);
                                                            Log.WriteErrorLog(" " + msg + " in VC.RFS023");
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string msg = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + msg + " in VC.RFS024");
                                                }
                                            }
                                        }


                                        // read main email
                                        if (lastTag == @"<OPFContactCopyDefaultEmailAddress>")
                                        {
                                            // Clearing lastTag right away stops this block from
                                            // running again on the next element. It works like the
                                            // member-list block above.
                                            lastTag = string.Empty;

                                            // Reads the elements inside the default-address
                                            // element with ReadOuterXml, one complete element per
                                            // pass, until an empty result shows the reader is no
                                            // longer on an element.
                                            while (true)
                                            {
                                                try
                                                {
                                                    string result = reader.ReadOuterXml();  // next xml tag element
                                                    if (result.Length == 0)
                                                    {
                                                        break;
                                                    }

                                                    // Only markup that starts with
                                                    // "<contactEmailAddress" is parsed. Any other
                                                    // element is consumed and ignored.
                                                    if (result.IndexOf(@"<contactEmailAddress", 0) == 0)
                                                    {
                                                        try
                                                        {
                                                            string str_mainContactEmailAdr = string.Empty;
                                                            string remainingXml = result;

                                                            while (true)
                                                            {
                                                                int addressIdx = remainingXml.IndexOf(@"OPFContactEmailAddressAddress");
                                                                // The segment ends at the Type attribute, as for
                                                                // group members, so it holds the Name attribute
                                                                // that follows the address.
                                                                int typeIdx = remainingXml.IndexOf(@"OPFContactEmailAddressType", addressIdx + 1);
                                                                if ((addressIdx == -1) || (typeIdx == -1))
                                                                    break;

                                                                string nameStr = "";
                                                                // Takes the segment between the Address and Type
                                                                // attributes with the same index rules as the
                                                                // group-member parsing, so the name and address
                                                                // trims behave the same way on the same input.
                                                                str_mainContactEmailAdr = remainingXml.Substring(addressIdx, typeIdx - addressIdx);

                                                                int nameIdx = str_mainContactEmailAdr.IndexOf(@"OPFContactEmailAddressName");  // get displayname
                                                                if (nameIdx != -1)
                                                                {
                                                                    nameStr = str_mainContactEmailAdr.Substring(nameIdx, str_mainContactEmailAdr.Length - nameIdx);
                                                                    nameStr = nameStr.Replace("OPFContactEmailAddressName=", "");
                                                                    if (nameStr[0] == '"')
                                                                        nameStr = nameStr.Remove(0, 1);

                                                                    if (nameStr[nameStr.Length - 1] == ' ')
                                                                        nameStr = nameStr.Remove(nameStr.Length - 1, 1);

                                                                    if (nameStr[nameStr.Length - 1] == '"')
                                                                        nameStr = nameStr.Remove(nameStr.Length - 1, 1);

                                                                    str_mainContactEmailAdr = str_mainContactEmailAdr.Remove(nameIdx, str_mainContactEmailAdr.Length - nameIdx);  // remove name
                                                                }

                                                                str_mainContactEmailAdr = str_mainContactEmailAdr.Replace(@"OPFContactEmailAddressAddress=", "");

                                                                if (str_mainContactEmailAdr[0] == '"')
                                                                    str_mainContactEmailAdr = str_mainContactEmailAdr.Remove(0, 1);

                                                                if (str_mainContactEmailAdr[str_mainContactEmailAdr.Length - 1] == ' ')
                                                                    str_mainContactEmailAdr = str_mainContactEmailAdr.Remove(str_mainContactEmailAdr.Length - 1, 1);

                                                                if (str_mainContactEmailAdr[str_mainContactEmailAdr.Length - 1] == '"')
                                                                    str_mainContactEmailAdr = str_mainContactEmailAdr.Remove(str_mainContactEmailAdr.Length - 1, 1);

                                                                // At this point the address has had its prefix,
                                                                // surrounding quotes and one trailing space removed.
                                                                string addressStr = str_mainContactEmailAdr;  // get email

                                                                string emailAddress = string.Empty;
                                                                if (nameStr.Length > 0)
                                                                {
                                                                    emailAddress += nameStr;
                                                                    emailAddress += " ";
                                                                    emailAddress += @"<";
                                                                    emailAddress += addressStr;
                                                                    emailAddress += @">";
                                                                }
                                                                else
                                                                    emailAddress += addressStr;

                                                                // Every pair found overwrites email_Address. If the
                                                                // markup holds several addresses, only the last one
                                                                // reaches the vCard's EMAIL line.
                                                                email_Address = emailAddress;
                                                                remainingXml = remainingXml.Remove(0, typeIdx + 5);  // remove value
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string msg = string.Format("{0} exception caught", ex);
                                                            Log.WriteErrorLog(" " + msg + " in VC.RFS025");
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string msg = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + msg + " in VC.RFS026");
                                                    // Unlike the group-member loop, an exception here
                                                    // ends the loop, so the reader is not asked to read
                                                    // again after a failure.
                                                    break;
                                                }
                                            }
                                        }

                                        // Records the tag name after any special handling above.
                                        // Every element sets it, including ones the Text case
                                        // ignores, so an unknown element between a known tag and
                                        // some text keeps that text from being stored in the wrong
                                        // field.
                                        lastTag = "<" + reader.Name + ">";

                                        break;
                                    }

                                    // reader.Value is the text with predefined entities such as
                                    // &amp; already decoded. A field that appears more than once
                                    // keeps the last value read.
                                    case XmlNodeType.Text:
                                    {
                                        // The tag comparisons include the angle brackets, because
                                        // lastTag stores the full "<name>" form. Text that follows
                                        // an end tag never matches any of them.
                                        if (lastTag == @"<OPFGroupCopyDisplayName>")
                                        {
                                            groupName = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyFirstName>")
                                        {
                                            firstName = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyMiddleName>")
                                        {
                                            middleName = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyLastName>")
                                        {
                                            lastName = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyNotesPlain>")
                                        {
                                            notes = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyBusinessCity>")
                                        {
                                            businessCity = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyBusinessCountry>")
                                        {
                                            businessCountry = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyBusinessState>")
                                        {
                                            businessState = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyBusinessStreetAddress>")
                                        {
                                            businessStreet = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyBusinessZip>")
                                        {
                                            businessZip = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyBusinessDepartment>")
                                        {
                                            department = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyBusinessHomePage>")
                                        {
                                            businessHomePage = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyBusinessFax>")
                                        {
                                            businessFax = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyBusinessPhone>")
                                        {
                                            businessPhone = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyBusinessCompany>")
                                        {
                                            company = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyHomeCity>")
                                        {
                                            homeCity = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyHomeCountry>")
                                        {
                                            homeCountry = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyHomeState>")
                                        {
                                            homeState = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyHomeStreetAddress>")
                                        {
                                            homeStreet = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyHomeZip>")
                                        {
                                            homeZip = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyHomeWebPage>")
                                        {
                                            homeWebPage = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyHomePhone>")
                                        {
                                            homePhone = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyOtherPhone>")
                                        {
                                            otherPhone = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyOtherFax>")
                                        {
                                            otherFax = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyCellPhone>")
                                        {
                                            cellPhone = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyTitle>")
                                        {
                                            // title is used later as the name prefix in the N and
                                            // FN lines, not as the job title. The job title comes
                                            // from OPFContactCopyBusinessTitle.
                                            title = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyAnniversary>")
                                        {
                                            anniversary = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopySetNameSuffix>")
                                        {
                                            // The suffix comes from OPFContactCopySetNameSuffix.
                                            // It becomes the last component of N and the last word
                                            // of FN.
                                            nameSuffix = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyBirthday>")
                                        {
                                            birthday = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyNickName>")
                                        {
                                            nickName = reader.Value;
                                        }
                                        else if (lastTag == @"<OPFContactCopyBusinessTitle>")
                                        {
                                            businessTitle = reader.Value;
                                        }

                                        break;
                                    }

                                    // End tags trigger output. A group end tag writes that group's
                                    // file, and a contact end tag builds and converts that
                                    // contact's vCard from the values gathered since its start
                                    // tag.
                                    case XmlNodeType.EndElement:
                                    {
                                        try
                                        {
                                            if (reader.Name == "group")
                                            {
                                                try
                                                {
                                                    // Swaps characters that are awkward in file names
                                                    // for underscores, because the group name becomes
                                                    // the file name. For example, "Team: A/B" becomes
                                                    // "Team_ A_B".
                                                    groupName = groupName.Replace(':', '_');
                                                    groupName = groupName.Replace('*', '_');
                                                    groupName = groupName.Replace('?', '_');
                                                    groupName = groupName.Replace('>', '_');
                                                    groupName = groupName.Replace('<', '_');
                                                    groupName = groupName.Replace('|', '_');
                                                    groupName = groupName.Replace('\"', '_');
                                                    groupName = groupName.Replace('\\', '_');
                                                    groupName = groupName.Replace('/', '_');
                                                    groupName = groupName.Replace('\t', '_');
                                                    groupName = groupName.Replace('\n', '_');
                                                }
                                                catch (Exception ex)
                                                {
                                                    string msg = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + msg + " in VC.RFS034");
                                                }

                                                // write group to a file to read by contacts later

                                                string groupVcfPath = string.Empty;
                                                // A group with no display name gives a file called
                                                // ".vcf" in the folder. Groups whose cleaned names
                                                // match share a single file.
                                                groupVcfPath = Path.GetTempPath() + @"/TalsaTix/OLMViewer/" + groupName + @".vcf";

                                                // The count comes from the email list. The names
                                                // list has the same length, because both lists get
                                                // exactly one entry for each parsed pair.
                                                for (int i_grp = 0; i_grp < grpMemberEmails.Count; i_grp++)
                                                {
                                                    try
                                                    {
                                                        // Each member becomes a minimal version 3.0 card.
                                                        // The display name fills both N and FN, and an empty
                                                        // name still writes those two lines with nothing
                                                        // after the colon.
                                                        string vCard = @"BEGIN:VCARD";
                                                        vCard += "\n";
                                                        vCard += @"VERSION:3.0";
                                                        vCard += "\n";
                                                        vCard += "N:";
                                                        vCard += grpMemberNames[i_grp];
                                                        vCard += "\n";
                                                        vCard += "FN:";
                                                        vCard += grpMemberNames[i_grp];
                                                        vCard += "\n";

                                                        // Members whose address came out empty get a card
                                                        // with no EMAIL line.
                                                        if (grpMemberEmails[i_grp].Length > 0)
                                                        {
                                                            vCard += "EMAIL;TYPE=PREF,INTERNET:";
                                                            vCard += grpMemberEmails[i_grp];
                                                            vCard += "\n";
                                                        }

                                                        vCard += "END:VCARD";
                                                        vCard += "\n";
                                                        // A blank line follows each END:VCARD, which
                                                        // separates the cards in the shared group file.
                                                        vCard += "\n";

                                                        // AppendAllText creates the file when it is missing
                                                        // and adds to it otherwise. Nothing in this method
                                                        // removes group files, so a later run with the same
                                                        // group name adds more cards after the earlier ones.
                                                        File.AppendAllText(groupVcfPath, vCard);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string msg = string.Format("{0} exception caught", ex);
                                                        Log.WriteErrorLog(" " + msg + " in VC.RFS036");
                                                    }
                                                }
                                            }
                                            else if (reader.Name == "contact")
                                            {
                                                // Copies the parsed fields under the vCard property
                                                // they feed. email2Address, email3Address,
                                                // privateStreet, imAddress, customCategory,
                                                // business_extendedAddress, spouse and exportedDate
                                                // are always empty here, so their optional lines are
                                                // never written.
                                                string namePrefix = title;
                                                string firstname = firstName;
                                                string middlename = middleName;
                                                string lastname = lastName;
                                                string suffix = nameSuffix;

                                                string email1Address = email_Address;
                                                string email2Address = string.Empty;
                                                string email3Address = string.Empty;
                                                string organization = company;
                                                string jobTitle = businessTitle;
                                                string businessTelephoneNumber = businessPhone;
                                                string business_homePage = businessHomePage;
                                                string businessFaxNumber = businessFax;

                                                string homeTelephoneNumber = homePhone;
                                                string mobileTelephoneNumber = cellPhone;
                                                string personal_homePage = homeWebPage;
                                                string privateStreet = string.Empty;

                                                string home_city = homeCity;
                                                string home_state = homeState;
                                                string home_zip = homeZip;
                                                string home_country = homeCountry;

                                                string otherTelephoneNumber = otherPhone;
                                                string otherFaxNumber = otherFax;
                                                string imAddress = string.Empty;
                                                string customCategory = string.Empty;

                                                string business_extendedAddress = string.Empty;
                                                string business_city = businessCity;
                                                string business_state = businessState;
                                                string business_zip = businessZip;
                                                string business_country = businessCountry;

                                                string nickname = nickName;
                                                string spouse = string.Empty;
                                                string body = notes;
                                                string anniversaryDate = anniversary;
                                                string birthdayDate = birthday;
                                                string business_street = businessStreet;
                                                string home_street = homeStreet;

                                                string exportedDate = string.Empty;


                                                // The card is built as text with "\n" line endings.
                                                // It is written to disk below because
                                                // MapiContact.FromVCard is given a file path.
                                                string vCard = "BEGIN:VCARD";
                                                vCard += "\n";
                                                vCard += "VERSION:3.0";
                                                vCard += "\n";
                                                // N is written only when at least one name part is
                                                // set. Its components are in the order
                                                // last;first;middle;prefix;suffix, so Lee, Ann and
                                                // Dr give "N:Lee;Ann;;Dr;".
                                                if ((lastname.Length > 0) || (firstname.Length > 0) || (middlename.Length > 0) || (namePrefix.Length > 0) || (suffix.Length > 0))
                                                {
                                                    vCard += "N:";
                                                    vCard += lastname;
                                                    vCard += ";";
                                                    vCard += firstname;
                                                    vCard += ";";
                                                    vCard += middlename;
                                                    vCard += ";";
                                                    vCard += namePrefix;
                                                    vCard += ";";
                                                    vCard += suffix;
                                                    vCard += "\n";
                                                }

                                                // FN is always written, joined with single spaces
                                                // that are kept even for empty parts. Dr, Ann, Lee
                                                // with no middle name and no suffix give "FN:Dr Ann
                                                // Lee " with two inner spaces and a trailing space.
                                                vCard += "FN:";  // fullname
                                                vCard += namePrefix;
                                                vCard += " ";
                                                vCard += firstname;
                                                vCard += " ";
                                                vCard += middlename;
                                                vCard += " ";
                                                vCard += lastname;
                                                vCard += " ";
                                                vCard += suffix;
                                                vCard += "\n";
                                                // ORG takes the company and adds the department as a
                                                // second component only when both are present, for
                                                // example "ORG:Acme;Sales". A department without a
                                                // company is not written.
                                                if (organization.Length > 0)
                                                {
                                                    vCard += "ORG:";
                                                    vCard += organization;
                                                    if (department.Length > 0)
                                                    {
                                                        vCard += ";";
                                                        vCard += department;
                                                    }
                                                    vCard += "\n";
                                                }
                                                if (jobTitle.Length > 0)
                                                {
                                                    vCard += "TITLE:";
                                                    vCard += jobTitle;
                                                    vCard += "\n";
                                                }
                                                // Each phone and fax number goes on its own TEL line
                                                // with WORK, HOME or CELL and VOICE or FAX
                                                // parameters. The other phone and other fax lines
                                                // carry no location parameter.
                                                if (businessTelephoneNumber.Length > 0)
                                                {
                                                    vCard += "TEL;WORK;VOICE:";
                                                    vCard += businessTelephoneNumber;
                                                    vCard += "\n";
                                                }
                                                if (businessFaxNumber.Length > 0)
                                                {
                                                    vCard += "TEL;WORK;FAX:";
                                                    vCard += businessFaxNumber;
                                                    vCard += "\n";
                                                }
                                                if (homeTelephoneNumber.Length > 0)
                                                {
                                                    vCard += "TEL;HOME;VOICE:";
                                                    vCard += homeTelephoneNumber;
                                                    vCard += "\n";
                                                }
                                                if (mobileTelephoneNumber.Length > 0)
                                                {
                                                    vCard += "TEL;CELL;VOICE:";
                                                    vCard += mobileTelephoneNumber;
                                                    vCard += "\n";
                                                }
                                                if (otherTelephoneNumber.Length > 0)
                                                {
                                                    vCard += "TEL;VOICE:";
                                                    vCard += otherTelephoneNumber;
                                                    vCard += "\n";
                                                }
                                                if (otherFaxNumber.Length > 0)
                                                {
                                                    vCard += "TEL;FAX:";
                                                    vCard += otherFaxNumber;
                                                    vCard += "\n";
                                                }
                                                // The work address line is written when any of
                                                // extended address, city, street, zip or country is
                                                // set. State is written inside the line but does
                                                // not, on its own, cause it to be written.
                                                if (business_extendedAddress.Length > 0 || business_city.Length > 0 || business_street.Length > 0 || business_zip.Length > 0 || business_country.Length > 0)
                                                {
                                                    try
                                                    {
                                                        // Line breaks inside address parts become spaces, so
                                                        // the ADR property stays on one line of the card.
                                                        business_extendedAddress = business_extendedAddress.Replace("\n", " ");
                                                        business_street = business_street.Replace("\n", " ");
                                                        business_city = business_city.Replace("\n", " ");
                                                        business_zip = business_zip.Replace("\n", " ");
                                                        business_state = business_state.Replace("\n", " ");
                                                        business_country = business_country.Replace("\n", " ");
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string msg = string.Format("{0} exception caught", ex);
                                                        Log.WriteErrorLog(" " + msg + " in VC.RFS040");
                                                    }

                                                    // ADR components follow an empty first component:
                                                    // extended address, street, city, state, zip and
                                                    // country, with a trailing semicolon. For example,
                                                    // street "1 Main", city "Oslo" and country "NO" give
                                                    // "ADR;WORK;PREF:;;1 Main;Oslo;;;NO;".
                                                    vCard += "ADR;WORK;PREF:;";
                                                    vCard += business_extendedAddress;
                                                    vCard += ";";
                                                    vCard += business_street;
                                                    vCard += ";";
                                                    vCard += business_city;
                                                    vCard += ";";
                                                    vCard += business_state;
                                                    vCard += ";";
                                                    vCard += business_zip;
                                                    vCard += ";";
                                                    vCard += business_country;
                                                    vCard += ";";
                                                    vCard += "\n";
                                                }
                                                // The home address line is written when any home
                                                // part is set. Unlike the work address, state alone
                                                // is enough here.
                                                if (privateStreet.Length > 0 || home_street.Length > 0 || home_city.Length > 0 || home_state.Length > 0 || home_zip.Length > 0 || home_country.Length > 0)
                                                {
                                                    try
                                                    {
                                                        privateStreet = privateStreet.Replace("\n", " ");
                                                        home_street = home_street.Replace("\n", " ");
                                                        home_city = home_city.Replace("\n", " ");
                                                        home_zip = home_zip.Replace("\n", " ");
                                                        home_state = home_state.Replace("\n", " ");
                                                        home_country = home_country.Replace("\n", " ");
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string msg = string.Format("{0} exception caught", ex);
                                                        Log.WriteErrorLog(" " + msg + " in VC.RFS041");
                                                    }

                                                    // Same component layout as the work address: the
                                                    // empty first component is followed by privateStreet
                                                    // in the extended-address position and then the home
                                                    // street.
                                                    vCard += "ADR;HOME:;";
                                                    vCard += privateStreet;
                                                    vCard += ";";
                                                    vCard += home_street;
                                                    vCard += ";";
                                                    vCard += home_city;
                                                    vCard += ";";
                                                    vCard += home_state;
                                                    vCard += ";";
                                                    vCard += home_zip;
                                                    vCard += ";";
                                                    vCard += home_country;
                                                    vCard += ";";
                                                    vCard += "\n";
                                                }
                                                // The work and home web pages go to separate URL
                                                // lines marked WORK and HOME, and each is written
                                                // only when it is set.
                                                if (business_homePage.Length > 0)
                                                {
                                                    vCard += "URL;WORK:";
                                                    vCard += business_homePage;
                                                    vCard += "\n";
                                                }
                                                if (personal_homePage.Length > 0)
                                                {
                                                    vCard += "URL;HOME:";
                                                    vCard += personal_homePage;
                                                    vCard += "\n";
                                                }
                                                if (imAddress.Length > 0)
                                                {
                                                    vCard += "X-MS-IMADDRESS:";
                                                    vCard += imAddress;
                                                    vCard += "\n";
                                                }
                                                if (nickname.Length > 0)
                                                {
                                                    vCard += "NICKNAME:";
                                                    vCard += nickname;
                                                    vCard += "\n";
                                                }
                                                if (email1Address.Length > 0)
                                                {
                                                    vCard += "EMAIL;TYPE=PREF,INTERNET:";
                                                    vCard += email1Address;
                                                    vCard += "\n";
                                                }
                                                if (email2Address.Length > 0)
                                                {
                                                    vCard += "EMAIL;TYPE=INTERNET:";
                                                    vCard += email2Address;
                                                    vCard += "\n";
                                                }

                                                if (email3Address.Length > 0)
                                                {
                                                    vCard += "EMAIL;TYPE=INTERNET:";
                                                    vCard += email3Address;
                                                    vCard += "\n";
                                                }

                                                // Notes of two characters or fewer are left out. The
                                                // backslash character and "n" form the two-character
                                                // escape that vCard text uses for a line break.
                                                if (body.Length > 2)
                                                {
                                                    char ccc = '\u005c';
                                                    string escapedNewline = ccc.ToString() + "n";
                                                    // CRLF is replaced before a lone LF. Doing it the
                                                    // other way round would leave a stray carriage
                                                    // return before each escape. For example, "a\r\nb"
                                                    // becomes a, a backslash, n, then b.
                                                    body = body.Replace("\r\n", escapedNewline);
                                                    body = body.Replace("\n", escapedNewline);
                                                    vCard += "NOTE:";
                                                    vCard += body;
                                                    vCard += "\n";
                                                }
                                                if (customCategory.Length > 0)
                                                {
                                                    vCard += "CATEGORIES:";
                                                    vCard += customCategory;
                                                    vCard += "\n";
                                                }
                                                if (spouse.Length > 0)
                                                {
                                                    vCard += "X-SPOUSE:";
                                                    vCard += spouse;
                                                    vCard += "\n";
                                                }
                                                // The anniversary and birthday strings are copied
                                                // exactly as they appeared in the XML, with no date
                                                // parsing or reformatting.
                                                if (anniversaryDate.Length > 0)
                                                {
                                                    vCard += "X-ANNIVERSARY:";
                                                    vCard += anniversaryDate;
                                                    vCard += "\n";
                                                }
                                                if (birthdayDate.Length > 0)
                                                {
                                                    vCard += "BDAY:";
                                                    vCard += birthdayDate;
                                                    vCard += "\n";
                                                }
                                                // REV is always written. With exportedDate empty,
                                                // the line is just "REV:".
                                                vCard += "REV:";
                                                vCard += exportedDate;
                                                vCard += "\n";
                                                vCard += "END:VCARD";
                                                vCard += "\n";

                                                //temporary save to file

                                                StreamWriter sw = null;
                                                try
                                                {
                                                    // The card goes to the shared scratch file first,
                                                    // and that file is overwritten for each contact. The
                                                    // MapiContact conversion below reads a separate
                                                    // per-contact file, not this one.
                                                    sw = new StreamWriter(vCardPath);
                                                    sw.Write(vCard);
                                                    sw.Write("\n");
                                                    sw.Close();

                                                    string vCardSavePath = vcfFolderPath;
                                                    vCardSavePath += @"/";
                                                    // The per-contact file is named after the first
                                                    // name, with slashes turned into underscores. For
                                                    // example, "Ann" gives Ann.vcf, and a contact with
                                                    // no first name gives ".vcf".
                                                    string vCardFileName = firstname.Replace('/', '_').Replace('\\', '_');
                                                    vCardSavePath += vCardFileName;
                                                    vCardSavePath += ".vcf";
                                                    // Deleting an existing file with the same name first
                                                    // means the conversion reads only this contact's
                                                    // card.
                                                    if (File.Exists(vCardSavePath))
                                                        File.Delete(vCardSavePath);
                                                    StreamWriter sw2 = new StreamWriter(vCardSavePath);  // saving so easier to convert back to MAPI that others have tested
                                                    sw2.Write(vCard);
                                                    // This call resolves to the format-string overload.
                                                    // The text has no placeholder, so it writes just the
                                                    // newline and the argument 1 is unused.
                                                    sw2.Write("\n", 1);
                                                    sw2.Close();

                                                    if (File.Exists(vCardSavePath))
                                                    {
                                                        // Loads the card just written, reading it as UTF-8,
                                                        // into a MAPI contact object.
                                                        MapiContact mapiContact = MapiContact.FromVCard(vCardSavePath, Encoding.UTF8);

                                                        var mStream = new MemoryStream();

                                                        // Saving to MSG in memory and loading it back as a
                                                        // MapiMessage is the route used here to get a
                                                        // MailMessage from the contact. The stream is
                                                        // rewound after saving, so loading reads it from its
                                                        // start.
                                                        mapiContact.Save(mStream, ContactSaveFormat.Msg);
                                                        mStream.Position = 0;
                                                        // Loads the MSG bytes back from the start of the
                                                        // stream, because the position was reset to 0 after
                                                        // saving.
                                                        MapiMessage mapiMsg = MapiMessage.FromStream(mStream);
                                                        MailConversionOptions mailOptions = new MailConversionOptions();
                                                        // Default conversion options are used. This
                                                        // assignment replaces any message set by an earlier
                                                        // contact in the same file.
                                                        mailMessage = mapiMsg.ToMailMessage(mailOptions);

                                                        // The per-contact file is removed once it has been
                                                        // converted, while the scratch tempVcf.vcf file
                                                        // stays on disk.
                                                        File.Delete(vCardSavePath);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Closes the scratch writer when the failure
                                                    // happened before its normal Close. A writer that is
                                                    // already closed can be closed again without error.
                                                    sw?.Close();
                                                    string msg = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + msg + " in VC.RFS043");
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string msg = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + msg + " in VC.RFS097");
                                            // This break leaves the switch, not the read loop.
                                            // Reading goes on with the next node, but lastTag
                                            // is not updated for this end tag.
                                            break;
                                        }

                                        // Records the end tag, so text that follows a closed
                                        // element does not match any start tag in the Text case
                                        // and is not stored.
                                        lastTag = "</" + reader.Name + ">";

                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception that escapes the switch is logged and ends the
                                // whole read loop. Any contacts or groups after that point are not
                                // processed.
                                string msg = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + msg + " in VC.RFS098");
                                break;
                            }
                        }

                        // Closes the reader once the loop ends. The using declaration also
                        // disposes it when this block exits.
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        // Catches failures in opening the reader or setting up the parse. These
                        // are logged, and mailMessage is left as it was.
                        string msg = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + msg + " in VC.RFS099");
                    }
                }
                catch (Exception ex)
                {
                    // This outer catch only logs. The method always returns normally, and the
                    // caller can tell that nothing converted only by seeing mailMessage unchanged.
                    string msg = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + msg + " in VC.RFS100");
                }
            }
        }

        #endregion
    }
}
