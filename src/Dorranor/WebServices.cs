/*
 * Handles files in a Temp folder under Config.ProgramData, and HTTPS certificate checks. New names
 * there are 32 hex digits plus the extension, and the folder is created first. Names starting with
 * "@" resolve into Temp unless the rest is rooted. The certificate callback accepts only
 * certificates with no SSL policy errors and is set only on the first call.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;

namespace Dorranor
{
	public class WebServices
	{
		private static bool CertificateValidationSet = false;

		private static string ProgramDataTemp
		{
			get { return Path.Combine(Config.ProgramData, "Temp"); }
		}

		public static string CreateProgramDataTempFilename(string extension)
		{
			Directory.CreateDirectory(ProgramDataTemp);

			return Path.Combine(ProgramDataTemp, Guid.NewGuid().ToString("N") + extension);
		}

		public static string GetProgramDataTempFile(string name)
		{
			if (!name.StartsWith("@"))
			{
				return name;
			}

			name = name.Substring(1);

			if (Path.IsPathRooted(name))
			{
				return name;
			}

			return Path.Combine(ProgramDataTemp, name);
		}

		public static void SetServerCertificateValidation()
		{
			if (!CertificateValidationSet)
			{
				ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None;
				CertificateValidationSet = true;
			}
		}
	}
}
