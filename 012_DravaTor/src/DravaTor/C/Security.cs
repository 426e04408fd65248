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
		public static byte [] key_Credentials = {0, 0, 0, 0, 0, 0, 0, 0};

		/// <summary>
		/// Key za Download.
		/// </summary>
		public static byte [] key_Download = {0, 0, 0, 0, 0, 0, 0, 0};

		/// <summary>
		/// Key za File.
		/// </summary>
		public static byte [] key_File = {0, 0, 0, 0, 0, 0, 0, 0};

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
		public static byte[] key_OnlineUsers = {0, 0, 0, 0, 0, 0, 0, 0};

		/// <summary>
		/// Key za Password.
		/// </summary>
		public static byte [] key_Password = {0, 0, 0, 0, 0, 0, 0, 0};

		/// <summary>
		/// Key za Print.
		/// </summary>
		public static byte [] key_Print = {0, 0, 0, 0, 0, 0, 0, 0};

		/// <summary>
		/// Key za Request.
		/// </summary>
		public static byte [] key_Request = {0, 0, 0, 0, 0, 0, 0, 0};

		/// <summary>
		/// Key za Signature.
		/// </summary>
		public static byte[] key_Signature = {0, 0, 0, 0, 0, 0, 0, 0};

		/// <summary>
		/// Key za Zip.
		/// </summary>
		public static byte [] key_Zip = {0, 0, 0, 0, 0, 0, 0, 0};

		/// <summary>
		/// QueryString (uri, request).
		/// </summary>
		public static string QueryString
		{
			get
			{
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
