using System;

namespace DravaTor.C
{
	/// <summary>
	/// Kljucevi i dekriptiranje query stringa.
	/// </summary>
	class Security : DravaTor.Security
	{
		/// <summary>
		/// Inicijalizacijski key.
		/// </summary>
		public static byte [] IV = {0, 0, 0, 0, 0, 0, 0, 0};

		/// <summary>
		/// Key za Credentials.
		/// </summary>
		public static byte [] key_Credentials = {180, 101, 156, 148, 208, 205, 67, 254};

		/// <summary>
		/// Key za Download.
		/// </summary>
		public static byte [] key_Download = {33, 102, 58, 28, 173, 120, 47, 110};

		/// <summary>
		/// Key za File.
		/// </summary>
		public static byte [] key_File = {183, 243, 54, 35, 149, 208, 178, 138};

		/// <summary>
		/// Key za Licence.
		/// </summary>
		public static byte[] key_Licence = {0, 0, 0, 0, 0, 0, 0, 0};

		/// <summary>
		/// Key za LicenceManager.
		/// </summary>
		public static byte[] key_LicenceManager = {0, 0, 0, 0, 0, 0, 0, 0};

		/// <summary>
		/// Key za LoginManagement.
		/// </summary>
		public static byte[] key_LoginManagement = {0, 0, 0, 0, 0, 0, 0, 0};

		/// <summary>
		/// Key za MAC.
		/// </summary>
		public static byte[] key_MAC = {0, 0, 0, 0, 0, 0, 0, 0};

		/// <summary>
		/// Key za OnlineUsers.
		/// </summary>
		public static byte[] key_OnlineUsers = {179, 97, 160, 95, 225, 16, 179, 44};

		/// <summary>
		/// Key za Password.
		/// </summary>
		public static byte [] key_Password = {203, 147, 52, 85, 157, 75, 81, 28};

		/// <summary>
		/// Key za Print.
		/// </summary>
		public static byte [] key_Print = {5, 18, 167, 38, 42, 207, 38, 106};

		/// <summary>
		/// Key za Request.
		/// </summary>
		public static byte [] key_Request = {0, 0, 0, 0, 0, 0, 0, 0};

		/// <summary>
		/// Key za Signature.
		/// </summary>
		public static byte[] key_Signature = {226, 52, 223, 43, 200, 223, 235, 224};

		/// <summary>
		/// Key za Zip.
		/// </summary>
		public static byte [] key_Zip = {111, 154, 57, 246, 239, 196, 29, 145};

		/// <summary>
		/// QueryString (uri, request).
		/// </summary>
		public static string QueryString
		{
			get
			{
				// Spaces are turned into '+' before decryption, to restore '+' characters that
				// arrive as spaces.
				return System.Web.HttpContext.Current.Request.ServerVariables["QUERY_STRING"].Replace(" ", "+");
			}
		}

		/// <summary>
		/// Dekriptira query string.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <returns>Dekriptiran string u uri.</returns>
		public static string DecryptQueryString(byte [] key)
		{
			// Every key is used with the same IV.
			return DravaTor.Security.Decrypt(QueryString, key, IV);
		}

		/// <summary>
		/// Query string decrypt + QS().
		/// </summary>
		/// <param name="variable">ID varijable.</param>
		/// <param name="key">Key.</param>
		/// <returns>Vrijednost varijable.</returns>
		public static string QS(string variable, byte [] key)
		{
			// Splitting on both '=' and '&' puts names at even indexes and values at odd ones. For
			// example, "a=1&b=2" becomes [a,1,b,2]. A value that contains '=' shifts the pairing.
			// Names match case-insensitively, and the first match wins. A name with no value
			// returns "".
			string [] request = DecryptQueryString(key).Split('=', '&');

			for (int i = 0; i < request.Length; i++)
			{
				if ((i % 2 == 0) && (request[i].ToLower() == variable.ToLower()))
				{
					try
					{
						return request[i+1];
					}
					catch
					{
						return "";
					}
				}
			}

			return "";
		}
	}
}
