using System;
using System.Text;

namespace MsgViewer.Tests
{
	/// <summary>
	/// Archive content in the shape the program reads: one message per .xml file, address lists
	/// as emailAddress elements side by side, attachments as messageAttachment elements whose URL
	/// names a file in the sibling com.microsoft.__Attachments folder; a contacts file or a
	/// calendar file holds all its contacts or appointments.
	/// </summary>
	public static class Samples
	{
		/// <summary>
		/// Addresses are "Name <addr>" or "addr"; attachments are "name=file in the attachment folder".
		/// </summary>
		public static string Mail (string subject, string from, string[] to, string[] cc = null, string[] bcc = null, string body = "", bool html = false, string sent = "2024-03-04T09:30:00", string[] attachments = null)
		{
			StringBuilder xml = new StringBuilder ();
			xml.Append ("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<emails>\n<email>\n");
			xml.Append ("<OPFMessageCopySubject>" + Escape (subject) + "</OPFMessageCopySubject>\n");
			xml.Append ("<OPFMessageCopySentTime>" + sent + "</OPFMessageCopySentTime>\n");
			xml.Append ("<OPFMessageCopyReceivedTime>" + sent + "</OPFMessageCopyReceivedTime>\n");
			xml.Append ("<OPFMessageCopyModDate>" + sent + "</OPFMessageCopyModDate>\n");
			xml.Append (Addresses ("OPFMessageCopyFromAddresses", new[] { from }));
			xml.Append (Addresses ("OPFMessageCopyToAddresses", to));
			xml.Append (Addresses ("OPFMessageCopyCCAddresses", cc));
			xml.Append (Addresses ("OPFMessageCopyBCCAddresses", bcc));
			xml.Append ("<OPFMessageGetHasHTML>" + (html ? "1" : "0") + "</OPFMessageGetHasHTML>\n");
			xml.Append ("<OPFMessageCopyBody>" + Escape (body) + "</OPFMessageCopyBody>\n");
			if (attachments != null) {
				xml.Append ("<OPFMessageCopyAttachmentList>");
				foreach (string attachment in attachments) {
					string[] parts = attachment.Split ('=');
					xml.Append ("<messageAttachment OPFAttachmentContentID=\"\" OPFAttachmentContentType=\"text/plain\" OPFAttachmentName=\"" + parts [0] + "\" OPFAttachmentURL=\"com.microsoft.__Attachments/" + Escape (parts [1]) + "\"></messageAttachment>");
				}
				xml.Append ("</OPFMessageCopyAttachmentList>\n");
			}
			xml.Append ("</email>\n</emails>\n");
			return xml.ToString ();
		}

		/// <summary>
		/// A contacts file: one contact a string array of "Field=value", Field naming the element
		/// OPFContactCopy&lt;Field&gt; (FirstName, LastName, BusinessCompany, BusinessTitle,
		/// BusinessHomePage, BusinessPhone, BusinessFax, HomePhone, CellPhone, HomeStreetAddress,
		/// HomeCity, BusinessStreetAddress, BusinessCity, ...); "Email=addr" gives the default email
		/// address. The root tag stands at the first column and everything else is indented, as the
		/// reader requires.
		/// </summary>
		public static string Contacts (params string[][] contacts)
		{
			StringBuilder xml = new StringBuilder ("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<contacts>\n");
			foreach (string[] contact in contacts) {
				xml.Append ("\t<contact>\n");
				foreach (string field in contact) {
					int cut = field.IndexOf ('=');
					string name = field.Substring (0, cut), value = field.Substring (cut + 1);
					if (name == "Email")
						xml.Append ("\t\t<OPFContactCopyDefaultEmailAddress>\n\t\t\t<contactEmailAddress OPFContactEmailAddressAddress=\"" + value + "\" OPFContactEmailAddressName=\"\" OPFContactEmailAddressType=\"0\"/>\n\t\t</OPFContactCopyDefaultEmailAddress>\n");
					else
						xml.Append ("\t\t<OPFContactCopy" + name + ">" + Escape (value) + "</OPFContactCopy" + name + ">\n");
				}
				xml.Append ("\t</contact>\n");
			}
			return xml.Append ("</contacts>\n").ToString ();
		}

		/// <summary>
		/// A calendar file: one appointment a string array of "Field=value", Field naming the
		/// element OPFCalendarEventCopy&lt;Field&gt; (Summary, StartTime, EndTime, StartTimeZone
		/// such as "(UTC+05:30) Chennai", Description, ...), or the whole element name when it
		/// starts with OPF. Times are as "2024-03-04T09:30:00". Root at the first column, the rest
		/// indented.
		/// </summary>
		public static string Calendar (params string[][] appointments)
		{
			StringBuilder xml = new StringBuilder ("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<appointments elementCount=\"" + appointments.Length + "\">\n");
			foreach (string[] appointment in appointments) {
				xml.Append ("\t<appointment>\n");
				foreach (string field in appointment) {
					int cut = field.IndexOf ('=');
					string name = field.Substring (0, cut);
					if (!name.StartsWith ("OPF"))
						name = "OPFCalendarEventCopy" + name;
					xml.Append ("\t\t<" + name + ">" + Escape (field.Substring (cut + 1)) + "</" + name + ">\n");
				}
				xml.Append ("\t</appointment>\n");
			}
			return xml.Append ("</appointments>\n").ToString ();
		}

		static string Addresses (string element, string[] addresses)
		{
			if (addresses == null || addresses.Length == 0)
				return "";
			StringBuilder xml = new StringBuilder ("<" + element + ">");
			foreach (string entry in addresses) {
				string name = "", address = entry;
				int open = entry.IndexOf ('<');
				if (open != -1) {
					name = entry.Substring (0, open).Trim ();
					address = entry.Substring (open + 1).TrimEnd ('>');
				}
				xml.Append ("<emailAddress OPFContactEmailAddressAddress=\"" + address + "\" OPFContactEmailAddressName=\"" + Escape (name) + "\" OPFContactEmailAddressType=\"0\"/>");
			}
			return xml.Append ("</" + element + ">\n").ToString ();
		}

		static string Escape (string text)
		{
			return text.Replace ("&", "&amp;").Replace ("<", "&lt;").Replace (">", "&gt;");
		}
	}
}
