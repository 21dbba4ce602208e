using System;
using System.Text;

namespace AlbeLix.Encryption
{
	/// <summary>
	/// not really perfect encryption..
	/// </summary>
	public class BasicEncryption
	{
		/// <summary>
		/// encrypts a given string using base64 encoding.
		/// </summary>
		/// <param name="s">string to encrypt</param>
		/// <returns>encrypted string.</returns>
		public static string EncryptStringBase64(string s)
		{
			byte[] bytesToEncode = System.Text.Encoding.UTF8.GetBytes(s);
			string result = System.Convert.ToBase64String(bytesToEncode);
			return result;
		}

		/// <summary>
		/// returns the decrypted base64 encoded string.
		/// </summary>
		/// <param name="s">string to decrypt</param>
		/// <returns>decrypted string</returns>
		public static string DecryptStringBase64(string s)
		{
			byte[] encodedDataAsBytes = System.Convert.FromBase64String(s);
			string result = System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);
			return result;
		}
	}
}
