using System;
using System.Text;

namespace MsgViewer.Tests
{
	/// <summary>
	/// Archive content in the shape the program reads: one message per .xml file, address lists
	/// as emailAddress elements side by side, attachments as messageAttachment elements whose URL
	/// names a file in the sibling com.microsoft.__Attachments folder.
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
					xml.Append ("<messageAttachment OPFAttachmentContentID=\"\" OPFAttachmentContentType=\"text/plain\" OPFAttachmentName=\"" + parts [0] + "\" OPFAttachmentURL=\"com.microsoft.__Attachments/" + parts [1] + "\"></messageAttachment>");
				}
				xml.Append ("</OPFMessageCopyAttachmentList>\n");
			}
			xml.Append ("</email>\n</emails>\n");
			return xml.ToString ();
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
