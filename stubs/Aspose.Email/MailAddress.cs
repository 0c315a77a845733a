// Stands in for Aspose.Email (the commercial library, not to be had here): the mail address
// types of namespace Aspose.Email, written from what src/ calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace Aspose.Email
{
	/// <summary>
	/// One mail address: "Name &lt;user@host&gt;" or "user@host".
	/// </summary>
	public class MailAddress
	{
		/// <summary>
		/// Makes an address from a bare address (or "Name &lt;address&gt;" text) and a display
		/// name; a non-empty displayName wins over a name inside address. Unless
		/// ignoreSmtpCheck is true, an address without a local part, '@' and domain throws
		/// FormatException.
		/// </summary>
		public MailAddress(string address, string displayName, bool ignoreSmtpCheck)
		{
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}
			string name;
			string addr;
			SplitEntry(address.Trim(), out name, out addr);
			if (!ignoreSmtpCheck && !IsValidAddress(addr))
			{
				throw new FormatException("The address \"" + address + "\" is not a valid mail address.");
			}
			Address = addr;
			DisplayName = (displayName != null && displayName.Trim().Length > 0) ? displayName.Trim() : name;
			OriginalAddressString = addr;
		}

		MailAddress(string entry, string name, string addr)
		{
			Address = addr;
			DisplayName = name;
			OriginalAddressString = entry;
		}

		/// <summary>The bare address, e.g. "ann@x.com".</summary>
		public string Address { get; }

		/// <summary>The name part, "" when there is none (never null).</summary>
		public string DisplayName { get; }

		/// <summary>The local part of the address, before the last '@'.</summary>
		public string User
		{
			get
			{
				int at = Address.LastIndexOf('@');
				return at < 0 ? Address : Address.Substring(0, at);
			}
		}

		/// <summary>The text the address was made from, trimmed (never null).</summary>
		public string OriginalAddressString { get; }

		/// <summary>"\"Name\" &lt;address&gt;" when there is a display name, else the address.</summary>
		public override string ToString()
		{
			if (DisplayName.Length == 0)
			{
				return Address;
			}
			return "\"" + DisplayName.Replace("\"", "\\\"") + "\" <" + Address + ">";
		}

		/// <summary>
		/// Parses "Name &lt;a@b.c&gt;" or "a@b.c". When the text is a ';'-separated list, the
		/// first valid entry is taken. Empty text, or text without any valid address, throws
		/// FormatException; null gives null.
		/// </summary>
		public static implicit operator MailAddress(string address)
		{
			if (address == null)
			{
				return null;
			}
			foreach (string entry in SplitList(address))
			{
				MailAddress parsed = TryParseEntry(entry);
				if (parsed != null)
				{
					return parsed;
				}
			}
			throw new FormatException("\"" + address + "\" holds no valid mail address.");
		}

		/// <summary>
		/// Parses one entry of a list; null when it holds no valid address.
		/// </summary>
		internal static MailAddress TryParseEntry(string entry)
		{
			string text = entry.Trim();
			string name;
			string addr;
			SplitEntry(text, out name, out addr);
			if (!IsValidAddress(addr))
			{
				return null;
			}
			return new MailAddress(text, name, addr);
		}

		/// <summary>
		/// Splits address-list text on ';' only (never on ','), skipping a ';' inside double
		/// quotes or angle brackets and one that ends an XML/HTML character reference such as
		/// "&amp;amp;". Empty entries are dropped.
		/// </summary>
		internal static List<string> SplitList(string text)
		{
			List<string> entries = new List<string>();
			StringBuilder current = new StringBuilder();
			bool inQuotes = false;
			bool inAngle = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '"' && !inAngle && (i == 0 || text[i - 1] != '\\'))
				{
					inQuotes = !inQuotes;
				}
				else if (c == '<' && !inQuotes)
				{
					inAngle = true;
				}
				else if (c == '>' && !inQuotes)
				{
					inAngle = false;
				}
				else if (c == ';' && !inQuotes && !inAngle && !EndsCharacterReference(current))
				{
					AddEntry(entries, current.ToString());
					current.Clear();
					continue;
				}
				current.Append(c);
			}
			AddEntry(entries, current.ToString());
			return entries;
		}

		static void AddEntry(List<string> entries, string entry)
		{
			if (entry.Trim().Length > 0)
			{
				entries.Add(entry.Trim());
			}
		}

		// True when the text so far ends in "&name", "&#123" or "&#x1F", so that the ';' about
		// to come closes a character reference rather than separating two addresses.
		static bool EndsCharacterReference(StringBuilder text)
		{
			int i = text.Length - 1;
			while (i >= 0 && char.IsLetterOrDigit(text[i]) && text.Length - i <= 32)
			{
				i--;
			}
			if (i == text.Length - 1)
			{
				return false;
			}
			if (i >= 0 && text[i] == '#')
			{
				i--;
			}
			return i >= 0 && text[i] == '&';
		}

		// "Name <addr>" → name, addr; "<addr>" → "", addr; "addr" → "", addr. Surrounding
		// quotes of the name are removed.
		static void SplitEntry(string text, out string name, out string addr)
		{
			name = "";
			addr = text;
			int open = -1;
			bool inQuotes = false;
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '"' && (i == 0 || text[i - 1] != '\\'))
				{
					inQuotes = !inQuotes;
				}
				else if (text[i] == '<' && !inQuotes)
				{
					open = i;
				}
			}
			if (open < 0)
			{
				return;
			}
			int close = text.IndexOf('>', open + 1);
			if (close < 0)
			{
				close = text.Length;
			}
			addr = text.Substring(open + 1, close - open - 1).Trim();
			name = text.Substring(0, open).Trim();
			if (name.Length >= 2 && name[0] == '"' && name[name.Length - 1] == '"')
			{
				name = name.Substring(1, name.Length - 2).Replace("\\\"", "\"").Trim();
			}
		}

		// A local part, one '@' separator (the last one) and a domain, with no white space and
		// none of the characters that delimit addresses in a header.
		static bool IsValidAddress(string addr)
		{
			int at = addr.LastIndexOf('@');
			if (at <= 0 || at == addr.Length - 1)
			{
				return false;
			}
			foreach (char c in addr)
			{
				if (char.IsWhiteSpace(c) || char.IsControl(c) || c == '<' || c == '>' || c == ',' || c == ';')
				{
					return false;
				}
			}
			string domain = addr.Substring(at + 1);
			return domain.IndexOf('@') < 0 && domain[0] != '.' && domain[domain.Length - 1] != '.';
		}
	}

	/// <summary>
	/// A list of mail addresses, as in To, CC and Bcc.
	/// </summary>
	public class MailAddressCollection : Collection<MailAddress>
	{
		/// <summary>
		/// Parses a list joined with "; ". Entries without a valid address are skipped; text
		/// that is not blank but holds no valid address at all throws FormatException. Null or
		/// blank text gives an empty list.
		/// </summary>
		public static implicit operator MailAddressCollection(string addresses)
		{
			MailAddressCollection list = new MailAddressCollection();
			if (addresses == null || addresses.Trim().Length == 0)
			{
				return list;
			}
			foreach (string entry in MailAddress.SplitList(addresses))
			{
				MailAddress parsed = MailAddress.TryParseEntry(entry);
				if (parsed != null)
				{
					list.Add(parsed);
				}
			}
			if (list.Count == 0)
			{
				throw new FormatException("\"" + addresses + "\" holds no valid mail address.");
			}
			return list;
		}

		/// <summary>The entries' ToString() joined with ", "; "" for an empty list.</summary>
		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			foreach (MailAddress address in this)
			{
				if (text.Length > 0)
				{
					text.Append(", ");
				}
				text.Append(address.ToString());
			}
			return text.ToString();
		}
	}
}
