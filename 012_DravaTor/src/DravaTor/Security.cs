using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DravaTor
{
	/// <summary>
	/// DES encryption of short texts (passwords, query strings, licence data) with the keys of
	/// C.Security, which derives from this class. The text is UTF-8, the cipher text Base64, as in
	/// FinishUpdate's OfficeChart. DES refuses weak keys (all zeros among them, as the licence keys
	/// are): with such a key Encrypt and Decrypt throw CryptographicException.
	/// </summary>
	public class Security
	{
		public static string Encrypt(string value, byte[] key)
		{
			return Encrypt(value, key, C.Security.IV);
		}

		public static string Encrypt(string value, byte[] key, byte[] IV)
		{
			byte[] inputBytes = Encoding.UTF8.GetBytes(value);

			MemoryStream ms = new MemoryStream();
			CryptoStream cs = new CryptoStream(ms, new DESCryptoServiceProvider().CreateEncryptor(key, IV), CryptoStreamMode.Write);

			cs.Write(inputBytes, 0, inputBytes.Length);
			cs.FlushFinalBlock();

			return Convert.ToBase64String(ms.ToArray());
		}

		public static string Decrypt(string value, byte[] key)
		{
			return Decrypt(value, key, C.Security.IV);
		}

		public static string Decrypt(string value, byte[] key, byte[] IV)
		{
			byte[] inputBytes = Convert.FromBase64String(value);

			MemoryStream ms = new MemoryStream();
			CryptoStream cs = new CryptoStream(ms, new DESCryptoServiceProvider().CreateDecryptor(key, IV), CryptoStreamMode.Write);

			cs.Write(inputBytes, 0, inputBytes.Length);
			cs.FlushFinalBlock();

			return Encoding.UTF8.GetString(ms.ToArray());
		}

		/// <summary>
		/// A new random password of 8 letters and digits (the pattern of the resetUserPassword
		/// script function).
		/// </summary>
		public static string GetTempPassword()
		{
			string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			byte[] bytes = new byte[8];
			RandomNumberGenerator.Create().GetBytes(bytes);
			StringBuilder sb = new StringBuilder();
			foreach (byte b in bytes)
				sb.Append(chars[b % chars.Length]);
			return sb.ToString();
		}

		/// <summary>
		/// The script function tempPassword(password): the password given, or a new one when it is
		/// empty.
		/// </summary>
		public static string GetTempPassword(string password)
		{
			return password == null || password.Length == 0 ? GetTempPassword() : password;
		}
	}
}
