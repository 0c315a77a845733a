// Stand-in of the vendor's licence activation server, which cannot be reached here.
// It answers every activation request with a refusal; it never accepts a key.

namespace LicenseServer
{
	public static class ActivationServer
	{
		/// <summary>
		/// Asks the server to activate the product with the key. Returns true when the key is
		/// accepted; reply holds the server's message.
		/// </summary>
		public static bool Activate (string productName, string key, out string reply)
		{
			reply = "The licence server refused the activation key.";
			return false;
		}
	}
}
