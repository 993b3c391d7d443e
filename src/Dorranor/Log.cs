/*
 * Appends one tab-separated entry per call (local time in milliseconds, level, message, and the
 * exception text if any) to Logs/Dorranor.log under ProgramData, creating the folder when needed.
 * The static lock orders writers within this process only.
 */
using System;
using System.IO;

namespace Dorranor
{
	public class Log
	{
		private static object Lock = new object();

		public static void Info(string message)
		{
			Write("Info", message, null);
		}

		public static void Warning(string message)
		{
			Write("Warning", message, null);
		}

		public static void Warning(string message, Exception ex)
		{
			Write("Warning", message, ex);
		}

		public static void Error(string message, Exception ex)
		{
			Write("Error", message, ex);
		}

		public static void Report(string message)
		{
			Write("Report", message, null);
		}

		private static void Write(string level, string message, Exception ex)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + level + "\t" + message;

			if (ex != null)
			{
				line += "\t" + ex.ToString();
			}

			string directory = Path.Combine(Config.ProgramData, "Logs");

			lock (Lock)
			{
				Directory.CreateDirectory(directory);
				File.AppendAllText(Path.Combine(directory, "Dorranor.log"), line + Environment.NewLine);
			}
		}
	}
}
