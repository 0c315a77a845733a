// Stands in for Aspose.Email (the commercial library, not to be had here): the message types of
// namespace Aspose.Email, written from what src/ calls. Writing a message as EML is handed on to
// MimeKit.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using MimeKit;
using MimeKit.Text;

namespace Aspose.Email
{
	/// <summary>
	/// A mail message: addresses, subject, plain and HTML body, date, attachments.
	/// </summary>
	public class MailMessage
	{
		MailAddressCollection to = new MailAddressCollection();
		MailAddressCollection cc = new MailAddressCollection();
		MailAddressCollection bcc = new MailAddressCollection();
		string body;
		string htmlBody;
		internal readonly List<AlternateView> AlternateViews = new List<AlternateView>();

		public MailMessage()
		{
			Attachments = new AttachmentCollection();
			Date = DateTime.MinValue;
		}

		/// <summary>The sender; null until set.</summary>
		public MailAddress From { get; set; }

		/// <summary>Never null: setting null gives an empty list.</summary>
		public MailAddressCollection To
		{
			get { return to; }
			set { to = value ?? new MailAddressCollection(); }
		}

		public MailAddressCollection CC
		{
			get { return cc; }
			set { cc = value ?? new MailAddressCollection(); }
		}

		public MailAddressCollection Bcc
		{
			get { return bcc; }
			set { bcc = value ?? new MailAddressCollection(); }
		}

		/// <summary>Null until set.</summary>
		public string Subject { get; set; }

		/// <summary>
		/// The plain-text body. When no plain text was set, the text of HtmlBody (tags removed,
		/// entities decoded, a line break where a block or &lt;br&gt; was); "" when neither is
		/// set. Alternate views (such as a calendar request) never count as body.
		/// </summary>
		public string Body
		{
			get
			{
				if (!string.IsNullOrEmpty(body))
				{
					return body;
				}
				if (!string.IsNullOrEmpty(htmlBody))
				{
					return HtmlText.ToPlainText(htmlBody);
				}
				return "";
			}
			set { body = value; }
		}

		/// <summary>The HTML body; "" when none was set.</summary>
		public string HtmlBody
		{
			get { return htmlBody ?? ""; }
			set { htmlBody = value; }
		}

		/// <summary>Stored as given; DateTime.MinValue until set.</summary>
		public DateTime Date { get; set; }

		public AttachmentCollection Attachments { get; }

		public bool IsDraft { get; set; }

		/// <summary>Adds another representation of the message, e.g. a calendar request.</summary>
		public void AddAlternateView(AlternateView view)
		{
			if (view == null)
			{
				throw new ArgumentNullException("view");
			}
			AlternateViews.Add(view);
		}

		/// <summary>
		/// Writes the message to stream. Only EML (SaveOptions.DefaultEml) can be written; MSG
		/// options throw NotSupportedException.
		/// </summary>
		public void Save(Stream stream, SaveOptions options)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			if (options == null)
			{
				throw new ArgumentNullException("options");
			}
			if (!options.IsEml)
			{
				throw new NotSupportedException("Only EML output is available in this replacement of Aspose.Email.");
			}
			MimeMessage mime = ToMime();
			mime.WriteTo(stream);
		}

		MimeMessage ToMime()
		{
			MimeMessage mime = new MimeMessage();
			if (From != null)
			{
				mime.From.Add(ToMailbox(From));
			}
			foreach (MailAddress address in to)
			{
				mime.To.Add(ToMailbox(address));
			}
			foreach (MailAddress address in cc)
			{
				mime.Cc.Add(ToMailbox(address));
			}
			foreach (MailAddress address in bcc)
			{
				mime.Bcc.Add(ToMailbox(address));
			}
			mime.Subject = Subject ?? "";
			if (Date != DateTime.MinValue)
			{
				try
				{
					DateTime local = Date.Kind == DateTimeKind.Utc ? Date.ToLocalTime() : Date;
					mime.Date = new DateTimeOffset(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), TimeZoneInfo.Local.GetUtcOffset(local));
				}
				catch (ArgumentException)
				{
					// A date at the very edge of the DateTime range has no offset form: the
					// Date header keeps MimeKit's default (the time of writing).
				}
			}

			List<MimeEntity> views = new List<MimeEntity>();
			if (!string.IsNullOrEmpty(body) || (string.IsNullOrEmpty(htmlBody) && AlternateViews.Count == 0))
			{
				views.Add(new TextPart("plain") { Text = body ?? "" });
			}
			if (!string.IsNullOrEmpty(htmlBody))
			{
				views.Add(new TextPart("html") { Text = htmlBody });
			}
			foreach (AlternateView view in AlternateViews)
			{
				TextPart part = new TextPart(view.MediaSubtype) { Text = view.Content };
				if (view.Method != null)
				{
					part.ContentType.Parameters["method"] = view.Method;
				}
				views.Add(part);
			}
			MimeEntity content;
			if (views.Count == 1)
			{
				content = views[0];
			}
			else
			{
				Multipart alternative = new Multipart("alternative");
				foreach (MimeEntity view in views)
				{
					alternative.Add(view);
				}
				content = alternative;
			}
			if (Attachments.Count > 0)
			{
				Multipart mixed = new Multipart("mixed");
				mixed.Add(content);
				foreach (Attachment attachment in Attachments)
				{
					mixed.Add(attachment.ToMimePart());
				}
				content = mixed;
			}
			mime.Body = content;
			mime.Prepare(EncodingConstraint.SevenBit);
			return mime;
		}

		static MailboxAddress ToMailbox(MailAddress address)
		{
			return new MailboxAddress(address.DisplayName, address.Address);
		}
	}

	/// <summary>
	/// A file attached to a message; the file is read when the attachment is made.
	/// </summary>
	public class Attachment
	{
		readonly byte[] content;

		/// <summary>Reads the file at filePath; Name is its file name.</summary>
		public Attachment(string filePath)
		{
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}
			content = File.ReadAllBytes(filePath);
			Name = Path.GetFileName(filePath);
		}

		internal Attachment(string name, byte[] content)
		{
			this.content = content;
			Name = name;
		}

		public string Name { get; set; }

		internal byte[] Content
		{
			get { return content; }
		}

		internal MimePart ToMimePart()
		{
			string name = string.IsNullOrEmpty(Name) ? "attachment" : Name;
			MimePart part = new MimePart(MimeTypes.GetMimeType(name));
			part.Content = new MimeContent(new MemoryStream(content, false));
			part.ContentDisposition = new ContentDisposition(ContentDisposition.Attachment);
			part.ContentTransferEncoding = ContentEncoding.Base64;
			part.FileName = name;
			return part;
		}
	}

	public class AttachmentCollection : Collection<Attachment>
	{
	}

	/// <summary>
	/// Another representation of a message body, such as a text/calendar meeting request.
	/// </summary>
	public class AlternateView
	{
		internal AlternateView(string content, string mediaSubtype, string method)
		{
			Content = content;
			MediaSubtype = mediaSubtype;
			Method = method;
		}

		internal string Content { get; }

		/// <summary>The subtype of a text/* media type, e.g. "calendar".</summary>
		internal string MediaSubtype { get; }

		/// <summary>The iCalendar method parameter, e.g. "REQUEST", or null.</summary>
		internal string Method { get; }
	}

	/// <summary>
	/// How MailMessage.Save writes a message. DefaultEml writes EML.
	/// </summary>
	public class SaveOptions
	{
		static readonly SaveOptions defaultEml = new SaveOptions(true);

		internal SaveOptions(bool isEml)
		{
			IsEml = isEml;
		}

		public static SaveOptions DefaultEml
		{
			get { return defaultEml; }
		}

		internal bool IsEml { get; }
	}

	/// <summary>
	/// Options for saving as Outlook MSG. Kept as given; MSG output itself is not available.
	/// </summary>
	public class MsgSaveOptions : SaveOptions
	{
		public MsgSaveOptions(MailMessageSaveType saveType) : base(false)
		{
			SaveType = saveType;
		}

		internal MailMessageSaveType SaveType { get; }

		public bool PreserveOriginalDates { get; set; }
	}

	public enum MailMessageSaveType
	{
		OutlookMessageFormatUnicode
	}

	/// <summary>
	/// Options for turning a MapiMessage back into a MailMessage; none are needed here.
	/// </summary>
	public class MailConversionOptions
	{
	}

	/// <summary>
	/// HTML to plain text for MailMessage.Body: text is kept with its white space collapsed, tags,
	/// comments, scripts and styles are dropped, character references are decoded (a no-break
	/// space becomes a space), table cells are separated by a space, and a line break (written
	/// " \n", so the last word of a line stays a separate space-delimited word) goes where a
	/// block element starts or ends or a &lt;br&gt; is.
	/// </summary>
	static class HtmlText
	{
		const string LineBreak = " \n";

		internal static string ToPlainText(string html)
		{
			StringBuilder text = new StringBuilder();
			HtmlTokenizer tokenizer = new HtmlTokenizer(new StringReader(html));
			tokenizer.DecodeCharacterReferences = true;
			int hidden = 0;
			int pre = 0;
			int pendingBreaks = 0;
			bool pendingSpace = false;
			HtmlToken token;
			while (tokenizer.ReadNextToken(out token))
			{
				if (token.Kind == HtmlTokenKind.Tag)
				{
					HtmlTagToken tag = (HtmlTagToken)token;
					if (IsHidden(tag.Id))
					{
						if (!tag.IsEmptyElement)
						{
							hidden = Math.Max(0, hidden + (tag.IsEndTag ? -1 : 1));
						}
					}
					else if (tag.Id == HtmlTagId.Br)
					{
						pendingBreaks++;
					}
					else if (tag.Id == HtmlTagId.TD || tag.Id == HtmlTagId.TH)
					{
						pendingSpace = true;
					}
					else if (IsBlock(tag.Id))
					{
						pendingBreaks = Math.Max(pendingBreaks, 1);
						if (tag.Id == HtmlTagId.Pre && !tag.IsEmptyElement)
						{
							pre = Math.Max(0, pre + (tag.IsEndTag ? -1 : 1));
						}
					}
				}
				else if ((token.Kind == HtmlTokenKind.Data || token.Kind == HtmlTokenKind.CData) && hidden == 0)
				{
					string data = token.Kind == HtmlTokenKind.Data ? ((HtmlDataToken)token).Data : ((HtmlCDataToken)token).Data;
					data = data.Replace('\u00A0', ' ');
					if (pre > 0)
					{
						string[] lines = data.Replace("\r\n", "\n").Split('\n');
						for (int i = 0; i < lines.Length; i++)
						{
							if (i > 0)
							{
								pendingBreaks++;
							}
							Append(text, lines[i], ref pendingBreaks, ref pendingSpace);
						}
						continue;
					}
					StringBuilder collapsed = new StringBuilder();
					foreach (char c in data)
					{
						if (char.IsWhiteSpace(c))
						{
							if (collapsed.Length == 0)
							{
								pendingSpace = true;
							}
							else if (collapsed[collapsed.Length - 1] != ' ')
							{
								collapsed.Append(' ');
							}
						}
						else
						{
							collapsed.Append(c);
						}
					}
					bool trailingSpace = collapsed.Length > 0 && collapsed[collapsed.Length - 1] == ' ';
					Append(text, collapsed.ToString().TrimEnd(' '), ref pendingBreaks, ref pendingSpace);
					if (trailingSpace)
					{
						pendingSpace = true;
					}
				}
			}
			return text.ToString();
		}

		static void Append(StringBuilder text, string words, ref int pendingBreaks, ref bool pendingSpace)
		{
			if (words.Length == 0)
			{
				return;
			}
			if (text.Length > 0)
			{
				if (pendingBreaks > 0)
				{
					text.Append(LineBreak);
					if (pendingBreaks > 1)
					{
						text.Append(LineBreak);
					}
				}
				else if (pendingSpace && text[text.Length - 1] != ' ')
				{
					text.Append(' ');
				}
			}
			pendingBreaks = 0;
			pendingSpace = false;
			text.Append(words);
		}

		static bool IsHidden(HtmlTagId id)
		{
			return id == HtmlTagId.Script || id == HtmlTagId.Style || id == HtmlTagId.Head || id == HtmlTagId.Title;
		}

		static bool IsBlock(HtmlTagId id)
		{
			switch (id)
			{
				case HtmlTagId.Address:
				case HtmlTagId.Article:
				case HtmlTagId.Aside:
				case HtmlTagId.BlockQuote:
				case HtmlTagId.Body:
				case HtmlTagId.Caption:
				case HtmlTagId.Center:
				case HtmlTagId.DD:
				case HtmlTagId.Div:
				case HtmlTagId.DL:
				case HtmlTagId.DT:
				case HtmlTagId.FieldSet:
				case HtmlTagId.Footer:
				case HtmlTagId.Form:
				case HtmlTagId.H1:
				case HtmlTagId.H2:
				case HtmlTagId.H3:
				case HtmlTagId.H4:
				case HtmlTagId.H5:
				case HtmlTagId.H6:
				case HtmlTagId.Header:
				case HtmlTagId.HR:
				case HtmlTagId.LI:
				case HtmlTagId.Nav:
				case HtmlTagId.OL:
				case HtmlTagId.P:
				case HtmlTagId.Pre:
				case HtmlTagId.Section:
				case HtmlTagId.Table:
				case HtmlTagId.TR:
				case HtmlTagId.UL:
					return true;
				default:
					return false;
			}
		}
	}
}
