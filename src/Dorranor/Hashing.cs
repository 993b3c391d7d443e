/*
 * Hashes the UTF-8 bytes with MD5 into 32 lower-case hex characters; MD5HexObject hashes the
 * DataContract XML of an object.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Dorranor
{
	public class Hashing
	{
		public static string MD5Hex(string text)
		{
			using (MD5 md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));

				return BitConverter.ToString(hash).Replace("-", "").ToLower();
			}
		}

		public static string MD5HexObject(object value)
		{
			return MD5Hex(Serialization.Write(value));
		}
	}
}
