/*
 * Hashes a string's UTF-8 bytes with MD5 into lowercase hex and checks it against a given hash.
 */
namespace WelnoVia.ZALTEVAN.ExtensionMethods
{
	using System;
	using System.Linq;
	using System.Text;
	using System.Security.Cryptography;

	public static class MD5ExtensionMethods
	{
		public static String GetMd5Hash(this MD5 md5Hash, String input)
		{
			byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

			StringBuilder sBuilder = new StringBuilder();

			for (int i = 0; i < data.Length; i++)
			{
				// "x2" gives two lowercase hex digits per byte, for example 10 becomes "0a", so 16
				// bytes make 32 characters.
				sBuilder.Append(data[i].ToString("x2")); // Convert the byte  to a hexadecimal string
			}

			return sBuilder.ToString();
		}

		public static bool VerifyMd5Hash(this MD5 md5Hash, String input, String hash)
		{
			String hashOfInput = md5Hash.GetMd5Hash(input);
			// Ignoring case lets an uppercase hex hash match.
			StringComparer comparer = StringComparer.OrdinalIgnoreCase;

			return comparer.Compare(hashOfInput, hash) == 0 ? true : false;
		}
	}
}
