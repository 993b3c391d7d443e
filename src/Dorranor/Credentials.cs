/*
 * Reads Credentials.txt from ProgramData on every call, finds the row by primary key and throws
 * for an unknown key; null fields become empty strings.
 */
using System;
using System.Data;
using System.IO;
using System.Net;

namespace Dorranor
{
	public class Credentials
	{
		public static NetworkCredential GetCredential(string key)
		{
			DataTable table = Dorranor.Data.TextTable.ReadFile(Path.Combine(Config.ProgramData, "Credentials.txt"));

			DataRow row = table.Rows.Find(key);

			if (row == null)
			{
				throw new ApplicationException("Credentials; GetCredential, unknown key:\t" + key);
			}

			return new NetworkCredential(Convert.ToString(row["UserName"]), Convert.ToString(row["Password"]), Convert.ToString(row["Domain"]));
		}
	}
}
