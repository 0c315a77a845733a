// Stands in for Aspose.Email (the commercial library, not to be had here): the MAPI types of
// namespace Aspose.Email.Mapi, written from what src/ calls. Reading a vCard is handed on to
// FolkerKinzel.VCards. There is no Outlook MSG writer: MapiContact.Save writes the contact as a
// vCard, which MapiMessage.FromStream reads back (the app keeps those bytes in memory only).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Aspose.Email.Calendar;
using FolkerKinzel.VCards;
using FolkerKinzel.VCards.Enums;
using FolkerKinzel.VCards.Extensions;
using FolkerKinzel.VCards.Models.Properties;

namespace Aspose.Email.Mapi
{
	/// <summary>
	/// An Outlook item in MAPI form: a message, a meeting request or a contact.
	/// </summary>
	public class MapiMessage
	{
		string messageClass;
		MailAddress from;
		List<MailAddress> to = new List<MailAddress>();
		List<MailAddress> cc = new List<MailAddress>();
		List<MailAddress> bcc = new List<MailAddress>();
		string subject;
		string body;
		string htmlBody;
		DateTime date;
		List<AlternateView> views = new List<AlternateView>();

		MapiMessage()
		{
			Attachments = new MapiAttachmentCollection();
			date = DateTime.MinValue;
		}

		/// <summary>The attachments of the item.</summary>
		public MapiAttachmentCollection Attachments { get; }

		public static MapiMessage FromMailMessage(MailMessage message)
		{
			return FromMailMessage(message, MapiConversionOptions.UnicodeFormat);
		}

		/// <summary>
		/// Converts a mail message; works for any message, including one without From,
		/// Subject or body. A message carrying a text/calendar view becomes a meeting request.
		/// </summary>
		public static MapiMessage FromMailMessage(MailMessage message, MapiConversionOptions options)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}
			MapiMessage mapi = new MapiMessage();
			mapi.messageClass = "IPM.Note";
			mapi.from = message.From;
			mapi.to.AddRange(message.To);
			mapi.cc.AddRange(message.CC);
			mapi.bcc.AddRange(message.Bcc);
			mapi.subject = message.Subject;
			mapi.body = message.Body;
			mapi.htmlBody = message.HtmlBody;
			mapi.date = message.Date;
			foreach (Attachment attachment in message.Attachments)
			{
				mapi.Attachments.Add(new MapiAttachment(attachment.Name, attachment.Content));
			}
			foreach (AlternateView view in message.AlternateViews)
			{
				mapi.views.Add(view);
				if (view.MediaSubtype == "calendar")
				{
					mapi.messageClass = "IPM.Schedule.Meeting.Request";
				}
			}
			return mapi;
		}

		/// <summary>
		/// Reads an item written by MapiContact.Save (a contact). The stream is read from its
		/// position; one left at its end holds no item and throws.
		/// </summary>
		public static MapiMessage FromStream(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			IReadOnlyList<VCard> cards = Vcf.Deserialize(stream, Encoding.UTF8, true);
			if (cards.Count == 0)
			{
				throw new InvalidDataException("The stream holds no item this replacement of Aspose.Email can read.");
			}
			MapiContact contact = MapiContact.FromCard(cards[0]);
			MapiMessage mapi = new MapiMessage();
			mapi.messageClass = "IPM.Contact";
			mapi.subject = contact.NameInfo.DisplayName;
			mapi.body = contact.Notes;
			return mapi;
		}

		/// <summary>
		/// The item as a mail message: addresses, subject, body, date, attachments and any
		/// alternate views. A contact gives its display name as Subject and its notes as Body.
		/// </summary>
		public MailMessage ToMailMessage(MailConversionOptions options)
		{
			MailMessage message = new MailMessage();
			message.From = from;
			foreach (MailAddress address in to)
			{
				message.To.Add(address);
			}
			foreach (MailAddress address in cc)
			{
				message.CC.Add(address);
			}
			foreach (MailAddress address in bcc)
			{
				message.Bcc.Add(address);
			}
			message.Subject = subject;
			if (!string.IsNullOrEmpty(htmlBody))
			{
				message.HtmlBody = htmlBody;
			}
			else
			{
				message.Body = body ?? "";
			}
			message.Date = date;
			foreach (MapiAttachment attachment in Attachments)
			{
				message.Attachments.Add(new Attachment(attachment.FileName, attachment.Content));
			}
			foreach (AlternateView view in views)
			{
				message.AddAlternateView(view);
			}
			return message;
		}

		/// <summary>
		/// The item in its typed form: a MapiCalendar for a meeting request, else this message.
		/// </summary>
		public object ToMapiMessageItem()
		{
			if (messageClass != "IPM.Schedule.Meeting.Request")
			{
				return this;
			}
			foreach (AlternateView view in views)
			{
				if (view.MediaSubtype == "calendar")
				{
					Appointment appointment = Appointment.Parse(view.Content);
					MapiCalendar calendar = new MapiCalendar();
					calendar.StartDate = appointment.StartDate;
					calendar.EndDate = appointment.EndDate;
					return calendar;
				}
			}
			return this;
		}
	}

	/// <summary>Options for MapiMessage.FromMailMessage; UnicodeFormat is the only one used.</summary>
	public class MapiConversionOptions
	{
		static readonly MapiConversionOptions unicodeFormat = new MapiConversionOptions();

		MapiConversionOptions()
		{
		}

		public static MapiConversionOptions UnicodeFormat
		{
			get { return unicodeFormat; }
		}
	}

	/// <summary>An attachment of a MAPI item.</summary>
	public class MapiAttachment
	{
		internal MapiAttachment(string fileName, byte[] content)
		{
			FileName = fileName;
			LongFileName = fileName;
			DisplayName = fileName;
			Content = content;
		}

		public string LongFileName { get; }

		public string DisplayName { get; }

		public string FileName { get; }

		internal byte[] Content { get; }
	}

	public class MapiAttachmentCollection : Collection<MapiAttachment>
	{
	}

	public enum ContactSaveFormat
	{
		Msg
	}

	/// <summary>
	/// A contact, read from a vCard. Property sets are never null; a leaf the card does not
	/// have is null (an absent EMAIL leaves Email1 null).
	/// </summary>
	public class MapiContact
	{
		VCard card;

		MapiContact()
		{
			NameInfo = new MapiContactNamePropertySet();
			ProfessionalInfo = new MapiContactProfessionalPropertySet();
			PersonalInfo = new MapiContactPersonalInfoPropertySet();
			PhysicalAddresses = new MapiContactPhysicalAddressPropertySet();
			Telephones = new MapiContactTelephonePropertySet();
			ElectronicAddresses = new MapiContactElectronicAddressPropertySet();
			Attachments = new MapiAttachmentCollection();
		}

		public MapiContactNamePropertySet NameInfo { get; }

		public MapiContactProfessionalPropertySet ProfessionalInfo { get; }

		public MapiContactPersonalInfoPropertySet PersonalInfo { get; }

		public MapiContactPhysicalAddressPropertySet PhysicalAddresses { get; }

		public MapiContactTelephonePropertySet Telephones { get; }

		public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; }

		/// <summary>Always empty: pictures and files of a vCard are not turned into attachments.</summary>
		public MapiAttachmentCollection Attachments { get; }

		internal string Notes { get; private set; }

		/// <summary>
		/// Reads the first vCard of the file. A file without a vCard throws FormatException.
		/// </summary>
		public static MapiContact FromVCard(string filePath, Encoding encoding)
		{
			IReadOnlyList<VCard> cards = Vcf.Load(filePath, encoding);
			if (cards.Count == 0)
			{
				throw new FormatException("The file \"" + filePath + "\" holds no vCard.");
			}
			return FromCard(cards[0]);
		}

		/// <summary>
		/// Writes the contact. The form written is a vCard 3.0 of the card the contact was read
		/// from, which MapiMessage.FromStream reads back.
		/// </summary>
		public void Save(Stream stream, ContactSaveFormat format)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			Vcf.Serialize(new VCard[] { card }, stream, VCdVersion.V3_0, null, VcfOpts.Default, true);
		}

		internal static MapiContact FromCard(VCard card)
		{
			MapiContact contact = new MapiContact();
			contact.card = card;

			TextProperty displayName = card.DisplayNames.PrefOrNull();
			contact.NameInfo.DisplayName = displayName == null ? "" : displayName.Value.Trim();

			OrgProperty organization = card.Organizations.PrefOrNull();
			if (organization != null && !string.IsNullOrWhiteSpace(organization.Value.Name))
			{
				contact.ProfessionalInfo.CompanyName = organization.Value.Name;
			}
			contact.ProfessionalInfo.Title = ValueOrNull(card.Titles.PrefOrNull());
			contact.PersonalInfo.BusinessHomePage = ValueOrNull(card.Urls.PrefOrNull(url => IsClass(url, PCl.Work)));

			AddressProperty home = card.Addresses.PrefOrNull(address => IsClass(address, PCl.Home));
			AddressProperty work = card.Addresses.PrefOrNull(address => IsClass(address, PCl.Work));
			contact.PhysicalAddresses.HomeAddress = home == null ? null : new MapiContactPhysicalAddress(Compose(home));
			contact.PhysicalAddresses.WorkAddress = work == null ? null : new MapiContactPhysicalAddress(Compose(work));

			contact.Telephones.BusinessTelephoneNumber = ValueOrNull(card.Phones.PrefOrNull(phone => IsClass(phone, PCl.Work) && IsVoice(phone)));
			contact.Telephones.HomeTelephoneNumber = ValueOrNull(card.Phones.PrefOrNull(phone => IsClass(phone, PCl.Home) && IsVoice(phone)));
			contact.Telephones.MobileTelephoneNumber = ValueOrNull(card.Phones.PrefOrNull(phone => IsPhoneType(phone, Tel.Cell)));

			string email = ValueOrNull(card.EMails.PrefOrNull());
			if (email != null)
			{
				contact.ElectronicAddresses.Email1 = new MapiContactElectronicAddress(email, null);
			}
			string businessFax = ValueOrNull(card.Phones.PrefOrNull(phone => IsClass(phone, PCl.Work) && IsPhoneType(phone, Tel.Fax)));
			if (businessFax != null)
			{
				contact.ElectronicAddresses.BusinessFax = new MapiContactElectronicAddress(null, businessFax);
			}

			contact.Notes = ValueOrNull(card.Notes.PrefOrNull()) ?? "";
			return contact;
		}

		static string ValueOrNull(TextProperty property)
		{
			if (property == null || string.IsNullOrWhiteSpace(property.Value))
			{
				return null;
			}
			return property.Value;
		}

		static bool IsClass(VCardProperty property, PCl propertyClass)
		{
			return property.Parameters.PropertyClass.HasValue && (property.Parameters.PropertyClass.Value & propertyClass) == propertyClass;
		}

		static bool IsPhoneType(VCardProperty property, Tel type)
		{
			return property.Parameters.PhoneType.HasValue && (property.Parameters.PhoneType.Value & type) == type;
		}

		// A voice number: not a fax, pager or mobile (TEL;WORK;VOICE or a plain TEL;WORK).
		static bool IsVoice(VCardProperty property)
		{
			return !IsPhoneType(property, Tel.Fax) && !IsPhoneType(property, Tel.Cell) && !IsPhoneType(property, Tel.Pager);
		}

		// "street, extended, city, region postal-code, country" from the non-empty parts.
		static string Compose(AddressProperty property)
		{
			List<string> parts = new List<string>();
			AddPart(parts, string.Join(" ", property.Value.Street));
			AddPart(parts, string.Join(" ", property.Value.Extended));
			AddPart(parts, string.Join(" ", property.Value.Locality));
			AddPart(parts, (string.Join(" ", property.Value.Region) + " " + string.Join(" ", property.Value.PostalCode)).Trim());
			AddPart(parts, string.Join(" ", property.Value.Country));
			return string.Join(", ", parts);
		}

		static void AddPart(List<string> parts, string part)
		{
			if (!string.IsNullOrWhiteSpace(part))
			{
				parts.Add(part.Trim());
			}
		}
	}

	public class MapiContactNamePropertySet
	{
		internal MapiContactNamePropertySet()
		{
		}

		/// <summary>The FN of the card, trimmed; "" when it is blank.</summary>
		public string DisplayName { get; internal set; }
	}

	public class MapiContactProfessionalPropertySet
	{
		internal MapiContactProfessionalPropertySet()
		{
		}

		/// <summary>The first ORG component.</summary>
		public string CompanyName { get; internal set; }

		/// <summary>TITLE.</summary>
		public string Title { get; internal set; }
	}

	public class MapiContactPersonalInfoPropertySet
	{
		internal MapiContactPersonalInfoPropertySet()
		{
		}

		/// <summary>URL;WORK.</summary>
		public string BusinessHomePage { get; internal set; }
	}

	public class MapiContactPhysicalAddressPropertySet
	{
		internal MapiContactPhysicalAddressPropertySet()
		{
		}

		/// <summary>ADR;HOME.</summary>
		public MapiContactPhysicalAddress HomeAddress { get; internal set; }

		/// <summary>ADR;WORK.</summary>
		public MapiContactPhysicalAddress WorkAddress { get; internal set; }
	}

	public class MapiContactPhysicalAddress
	{
		internal MapiContactPhysicalAddress(string address)
		{
			Address = address;
		}

		/// <summary>The whole address on one line.</summary>
		public string Address { get; }
	}

	public class MapiContactTelephonePropertySet
	{
		internal MapiContactTelephonePropertySet()
		{
		}

		/// <summary>TEL;WORK;VOICE.</summary>
		public string BusinessTelephoneNumber { get; internal set; }

		/// <summary>TEL;HOME;VOICE.</summary>
		public string HomeTelephoneNumber { get; internal set; }

		/// <summary>TEL;CELL.</summary>
		public string MobileTelephoneNumber { get; internal set; }
	}

	public class MapiContactElectronicAddressPropertySet
	{
		internal MapiContactElectronicAddressPropertySet()
		{
		}

		/// <summary>The preferred (else first) EMAIL.</summary>
		public MapiContactElectronicAddress Email1 { get; internal set; }

		/// <summary>TEL;WORK;FAX.</summary>
		public MapiContactElectronicAddress BusinessFax { get; internal set; }
	}

	public class MapiContactElectronicAddress
	{
		internal MapiContactElectronicAddress(string emailAddress, string faxNumber)
		{
			EmailAddress = emailAddress;
			FaxNumber = faxNumber;
		}

		/// <summary>The EMAIL value as written.</summary>
		public string EmailAddress { get; }

		public string FaxNumber { get; }
	}

	/// <summary>A calendar item in MAPI form; it keeps what is set on it.</summary>
	public class MapiCalendar
	{
		internal MapiCalendar()
		{
		}

		public DateTime StartDate { get; set; }

		public DateTime EndDate { get; set; }

		public MapiCalendarAttendees Attendees { get; set; }
	}

	public class MapiCalendarAttendees
	{
		public MapiRecipientCollection AppointmentRecipients { get; set; }

		public bool ResponseRequested { get; set; }
	}

	public class MapiRecipientCollection : Collection<MapiRecipient>
	{
		public MapiRecipient Add(string address, string displayName, MapiRecipientType recipientType)
		{
			MapiRecipient recipient = new MapiRecipient(address, displayName, recipientType);
			Add(recipient);
			return recipient;
		}
	}

	public class MapiRecipient
	{
		internal MapiRecipient(string emailAddress, string displayName, MapiRecipientType recipientType)
		{
			EmailAddress = emailAddress;
			DisplayName = displayName;
			RecipientType = recipientType;
		}

		public string EmailAddress { get; }

		public string DisplayName { get; }

		public MapiRecipientType RecipientType { get; }
	}

	public enum MapiRecipientType
	{
		MAPI_TO = 1
	}
}
