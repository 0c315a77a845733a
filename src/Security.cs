using System;
using System.Text;
using System.Security.Cryptography;

namespace MsgViewer
{
	/// <summary>
	/// The Config.plist line encoding: each record ("PType:1") is encrypted on its own with AES,
	/// keyed by the SHA-256 of the given key, and stored as one Base64 line holding the IV and
	/// the cipher text. A line that does not decrypt throws.
	/// </summary>
	public static class Security
	{
		public static string Encrypt (string plainLine, string key)
		{
			using (Aes aes = Aes.Create ()) {
				aes.Key = SHA256.HashData (Encoding.UTF8.GetBytes (key));
				aes.GenerateIV ();
				byte[] cipher = aes.EncryptCbc (Encoding.UTF8.GetBytes (plainLine), aes.IV);
				byte[] record = new byte[aes.IV.Length + cipher.Length];
				aes.IV.CopyTo (record, 0);
				cipher.CopyTo (record, aes.IV.Length);
				return Convert.ToBase64String (record);
			}
		}

		public static string Decrypt (string cipherLine, string key)
		{
			byte[] record = Convert.FromBase64String (cipherLine);
			using (Aes aes = Aes.Create ()) {
				aes.Key = SHA256.HashData (Encoding.UTF8.GetBytes (key));
				byte[] iv = new byte[16];
				if (record.Length <= iv.Length)
					throw new CryptographicException ("The config record is too short.");
				Array.Copy (record, iv, iv.Length);
				byte[] plain = aes.DecryptCbc (new ReadOnlySpan<byte> (record, iv.Length, record.Length - iv.Length), iv);
				return Encoding.UTF8.GetString (plain);
			}
		}
	}
}
