// Stands in for Aspose.Email (the commercial library, not to be had here): the appointment type
// of namespace Aspose.Email.Calendar, written from what src/ calls. The .ics is parsed by hand
// because the app writes it unfolded and unescaped (a multi-line raw DESCRIPTION, a TZID holding
// a colon), which general iCalendar readers reject.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Email.Calendar
{
	/// <summary>
	/// One calendar event (the first VEVENT of an iCalendar file).
	/// </summary>
	public class Appointment
	{
		static readonly HashSet<string> KnownProperties = new HashSet<string>(StringComparer.Ordinal)
		{
			"BEGIN", "END", "VERSION", "PRODID", "METHOD", "CALSCALE", "DTSTART", "DTEND", "DTSTAMP",
			"DUE", "DURATION", "SUMMARY", "DESCRIPTION", "LOCATION", "ORGANIZER", "ATTENDEE",
			"PRIORITY", "CLASS", "RRULE", "RDATE", "EXDATE", "EXRULE", "UID", "STATUS", "TRANSP",
			"CATEGORIES", "SEQUENCE", "CREATED", "LAST-MODIFIED", "URL", "ATTACH", "COMMENT",
			"CONTACT", "GEO", "RECURRENCE-ID", "RELATED-TO", "RESOURCES", "TZID", "TZNAME",
			"TZOFFSETFROM", "TZOFFSETTO", "TZURL", "TRIGGER", "ACTION", "REPEAT"
		};

		// Properties whose value never holds a colon, so the value starts after the last one
		// (the app's TZID parameter holds colons: "TZID=(UTC+05:30) Chennai, ...:20160304T093000").
		static readonly HashSet<string> DateProperties = new HashSet<string>(StringComparer.Ordinal)
		{
			"DTSTART", "DTEND", "DTSTAMP", "DUE", "RECURRENCE-ID", "CREATED", "LAST-MODIFIED", "RDATE", "EXDATE"
		};

		static readonly Regex DatePattern = new Regex(@"^\s*(\d{4})(\d{2})(\d{2})(?:T(\d{2})(\d{2})(\d{2})?)?", RegexOptions.CultureInvariant);

		Appointment()
		{
			Summary = "";
			Location = "";
			Description = "";
			StartDate = DateTime.MinValue;
			EndDate = DateTime.MinValue;
			Attendees = new MailAddressCollection();
			Attachments = new AttachmentCollection();
		}

		/// <summary>SUMMARY; "" when absent.</summary>
		public string Summary { get; private set; }

		/// <summary>The DTSTART digits as written, with no time zone applied; MinValue when absent or unreadable.</summary>
		public DateTime StartDate { get; set; }

		/// <summary>The DTEND digits as written; StartDate when DTEND is absent.</summary>
		public DateTime EndDate { get; set; }

		/// <summary>LOCATION; "" when absent.</summary>
		public string Location { get; private set; }

		/// <summary>The ATTENDEE addresses; an empty list when there are none (never null).</summary>
		public MailAddressCollection Attendees { get; }

		/// <summary>The ORGANIZER address; null when absent or not an address.</summary>
		public MailAddress Organizer { get; private set; }

		/// <summary>Always empty: attachments of an .ics are not read.</summary>
		public AttachmentCollection Attachments { get; }

		internal string Description { get; private set; }

		/// <summary>
		/// Reads the first VEVENT of the iCalendar file at filePath (UTF-8). Unknown or junk
		/// lines are skipped; a file without a VEVENT throws FormatException.
		/// </summary>
		public static Appointment Load(string filePath)
		{
			return Parse(File.ReadAllText(filePath, Encoding.UTF8));
		}

		/// <summary>
		/// The event as an iCalendar METHOD:REQUEST, for MailMessage.AddAlternateView.
		/// </summary>
		public AlternateView RequestApointment()
		{
			StringBuilder ics = new StringBuilder();
			AppendLine(ics, "BEGIN:VCALENDAR");
			AppendLine(ics, "VERSION:2.0");
			AppendLine(ics, "PRODID:-//MsgViewer//Aspose.Email replacement//EN");
			AppendLine(ics, "METHOD:REQUEST");
			AppendLine(ics, "BEGIN:VEVENT");
			AppendLine(ics, "DTSTART:" + StartDate.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture));
			AppendLine(ics, "DTEND:" + EndDate.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture));
			AppendLine(ics, "SUMMARY:" + Escape(Summary));
			if (Location.Length > 0)
			{
				AppendLine(ics, "LOCATION:" + Escape(Location));
			}
			if (Description.Length > 0)
			{
				AppendLine(ics, "DESCRIPTION:" + Escape(Description));
			}
			if (Organizer != null)
			{
				AppendLine(ics, "ORGANIZER" + CommonName(Organizer) + ":mailto:" + Organizer.Address);
			}
			foreach (MailAddress attendee in Attendees)
			{
				AppendLine(ics, "ATTENDEE" + CommonName(attendee) + ";RSVP=TRUE:mailto:" + attendee.Address);
			}
			AppendLine(ics, "END:VEVENT");
			AppendLine(ics, "END:VCALENDAR");
			return new AlternateView(ics.ToString(), "calendar", "REQUEST");
		}

		internal static Appointment Parse(string text)
		{
			Appointment appointment = new Appointment();
			List<Property> properties = new List<Property>();
			bool inEvent = false;
			bool seenEvent = false;
			int nested = 0;
			Property current = null;
			string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
			foreach (string line in lines)
			{
				if (current != null && line.Length > 0 && (line[0] == ' ' || line[0] == '\t'))
				{
					// A folded line continues the value (RFC 5545 3.1).
					current.Value += line.Substring(1);
					continue;
				}
				string name = ReadName(line);
				if (name == null)
				{
					// A line that starts no property continues a raw multi-line value, which
					// the app writes for DESCRIPTION without folding.
					if (current != null)
					{
						current.Value += "\n" + line;
					}
					continue;
				}
				current = null;
				string rest = line.Substring(name.Length);
				if (name == "BEGIN" || name == "END")
				{
					string component = rest.TrimStart(':', ';').Trim().ToUpperInvariant();
					if (!inEvent)
					{
						if (name == "BEGIN" && component == "VEVENT" && !seenEvent)
						{
							inEvent = true;
							seenEvent = true;
						}
					}
					else if (name == "BEGIN")
					{
						nested++;
					}
					else if (nested > 0)
					{
						nested--;
					}
					else if (component == "VEVENT")
					{
						inEvent = false;
					}
					continue;
				}
				if (inEvent && nested == 0)
				{
					current = Property.Read(name, rest);
					properties.Add(current);
				}
			}
			if (!seenEvent)
			{
				throw new FormatException("The calendar holds no VEVENT.");
			}

			bool haveStart = false;
			bool haveEnd = false;
			bool haveSummary = false;
			bool haveLocation = false;
			bool haveDescription = false;
			foreach (Property property in properties)
			{
				switch (property.Name)
				{
					case "DTSTART":
						if (!haveStart)
						{
							appointment.StartDate = ParseDate(property.Value);
							haveStart = true;
						}
						break;
					case "DTEND":
						if (!haveEnd)
						{
							appointment.EndDate = ParseDate(property.Value);
							haveEnd = true;
						}
						break;
					case "SUMMARY":
						if (!haveSummary)
						{
							appointment.Summary = Unescape(property.Value);
							haveSummary = true;
						}
						break;
					case "LOCATION":
						if (!haveLocation)
						{
							appointment.Location = Unescape(property.Value);
							haveLocation = true;
						}
						break;
					case "DESCRIPTION":
						if (!haveDescription)
						{
							appointment.Description = Unescape(property.Value);
							haveDescription = true;
						}
						break;
					case "ORGANIZER":
						if (appointment.Organizer == null)
						{
							appointment.Organizer = ToAddress(property);
						}
						break;
					case "ATTENDEE":
						MailAddress attendee = ToAddress(property);
						if (attendee != null)
						{
							appointment.Attendees.Add(attendee);
						}
						break;
				}
			}
			if (!haveEnd)
			{
				appointment.EndDate = appointment.StartDate;
			}
			return appointment;
		}

		// The property name at the start of line ("DTSTART" of "DTSTART;TZID=...:..."), or null
		// when the line does not start with a known (upper-case) or X- property name.
		static string ReadName(string line)
		{
			int i = 0;
			while (i < line.Length && ((line[i] >= 'A' && line[i] <= 'Z') || (line[i] >= '0' && line[i] <= '9') || line[i] == '-'))
			{
				i++;
			}
			if (i == 0 || i == line.Length || (line[i] != ':' && line[i] != ';'))
			{
				return null;
			}
			string name = line.Substring(0, i);
			if (KnownProperties.Contains(name) || name.StartsWith("X-", StringComparison.Ordinal))
			{
				return name;
			}
			return null;
		}

		// yyyyMMdd['T'HHmm[ss]] followed by anything (Z, an offset, fractions), read as written.
		static DateTime ParseDate(string value)
		{
			Match match = DatePattern.Match(value);
			if (!match.Success)
			{
				return DateTime.MinValue;
			}
			try
			{
				int hour = match.Groups[4].Success ? int.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture) : 0;
				int minute = match.Groups[5].Success ? int.Parse(match.Groups[5].Value, CultureInfo.InvariantCulture) : 0;
				int second = match.Groups[6].Success ? int.Parse(match.Groups[6].Value, CultureInfo.InvariantCulture) : 0;
				return new DateTime(
					int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture),
					int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture),
					int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture),
					hour, minute, second, DateTimeKind.Unspecified);
			}
			catch (ArgumentOutOfRangeException)
			{
				return DateTime.MinValue;
			}
		}

		// "mailto:a@b.c" with an optional CN parameter; null when the value is no address.
		static MailAddress ToAddress(Property property)
		{
			string value = property.Value.Trim();
			if (value.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
			{
				value = value.Substring(7).Trim();
			}
			MailAddress address = MailAddress.TryParseEntry(value);
			if (address == null)
			{
				return null;
			}
			string commonName;
			if (address.DisplayName.Length == 0 && property.Parameters.TryGetValue("CN", out commonName))
			{
				commonName = commonName.Trim();
				if (commonName.Length > 0 && commonName.IndexOf('<') < 0 && !string.Equals(commonName, address.Address, StringComparison.OrdinalIgnoreCase))
				{
					return new MailAddress(address.Address, commonName, true);
				}
			}
			return address;
		}

		static string Unescape(string value)
		{
			StringBuilder text = new StringBuilder(value.Length);
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				if (c == '\\' && i + 1 < value.Length)
				{
					char next = value[i + 1];
					if (next == 'n' || next == 'N')
					{
						text.Append('\n');
						i++;
						continue;
					}
					if (next == '\\' || next == ',' || next == ';')
					{
						text.Append(next);
						i++;
						continue;
					}
				}
				text.Append(c);
			}
			return text.ToString();
		}

		static string Escape(string value)
		{
			return value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
		}

		static string CommonName(MailAddress address)
		{
			if (address.DisplayName.Length == 0)
			{
				return "";
			}
			return ";CN=\"" + address.DisplayName.Replace("\"", "'") + "\"";
		}

		static void AppendLine(StringBuilder ics, string line)
		{
			ics.Append(line).Append("\r\n");
		}

		/// <summary>One content line: name, parameters, value.</summary>
		sealed class Property
		{
			internal string Name;
			internal Dictionary<string, string> Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			internal string Value;

			// rest is the line after the name: ":value" or ";PARAM=x;PARAM=y:value".
			internal static Property Read(string name, string rest)
			{
				Property property = new Property();
				property.Name = name;
				if (rest[0] == ':')
				{
					property.Value = rest.Substring(1);
					return property;
				}
				int separator;
				int mailto = rest.LastIndexOf(":mailto:", StringComparison.OrdinalIgnoreCase);
				if (DateProperties.Contains(name))
				{
					separator = rest.LastIndexOf(':');
				}
				else if ((name == "ATTENDEE" || name == "ORGANIZER") && mailto >= 0)
				{
					separator = mailto;
				}
				else
				{
					separator = FirstColonOutsideQuotes(rest);
				}
				if (separator < 0)
				{
					property.Value = "";
					separator = rest.Length;
				}
				else
				{
					property.Value = rest.Substring(separator + 1);
				}
				foreach (string parameter in SplitParameters(rest.Substring(1, Math.Max(0, separator - 1))))
				{
					int equals = parameter.IndexOf('=');
					if (equals > 0)
					{
						string value = parameter.Substring(equals + 1).Trim();
						if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
						{
							value = value.Substring(1, value.Length - 2);
						}
						property.Parameters[parameter.Substring(0, equals).Trim()] = value;
					}
				}
				return property;
			}

			static int FirstColonOutsideQuotes(string text)
			{
				bool inQuotes = false;
				for (int i = 0; i < text.Length; i++)
				{
					if (text[i] == '"')
					{
						inQuotes = !inQuotes;
					}
					else if (text[i] == ':' && !inQuotes)
					{
						return i;
					}
				}
				return -1;
			}

			static List<string> SplitParameters(string text)
			{
				List<string> parameters = new List<string>();
				StringBuilder current = new StringBuilder();
				bool inQuotes = false;
				foreach (char c in text)
				{
					if (c == '"')
					{
						inQuotes = !inQuotes;
					}
					if (c == ';' && !inQuotes)
					{
						parameters.Add(current.ToString());
						current.Clear();
						continue;
					}
					current.Append(c);
				}
				parameters.Add(current.ToString());
				return parameters;
			}
		}
	}
}
