/*
 * Runs the 7z command-line program as a child process to pack one file into a 7z archive or to
 * unpack an archive into a folder. Every path is made absolute, because 7z runs in another working
 * directory: the file's folder for Create and the archive's folder for Extract.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Dorranor
{
	public class Archive
	{
		/// <summary>
		/// Packs the file, under its own name, into a 7z archive. Returns null, or the warnings 7z gave.
		/// </summary>
		public static string Create(string archivePath, string filePath)
		{
			return SevenZip(Path.GetDirectoryName(Path.GetFullPath(filePath)), "a -t7z -y \"" + Path.GetFullPath(archivePath) + "\" \"" + Path.GetFileName(filePath) + "\"");
		}

		public static void Extract(string archivePath, string directory)
		{
			SevenZip(Path.GetDirectoryName(Path.GetFullPath(archivePath)), "x -y \"-o" + Path.GetFullPath(directory) + "\" \"" + Path.GetFullPath(archivePath) + "\"");
		}

		private static string SevenZip(string workingDirectory, string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("7z", arguments)
			{
				WorkingDirectory = workingDirectory,
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};

			using (Process process = Process.Start(start))
			{
				// Stderr is read asynchronously while stdout is drained, so 7z cannot stall on a
				// full pipe that nobody is reading.
				var errorRead = process.StandardError.ReadToEndAsync();
				string output = process.StandardOutput.ReadToEnd();
				string error = errorRead.Result;
				process.WaitForExit();

				// Exit code 0 gives null, code 1 returns the warning text, and any other code
				// throws.
				if (process.ExitCode == 0)
				{
					return null;
				}
				if (process.ExitCode == 1)
				{
					return output + error;
				}

				throw new ApplicationException("Archive; 7z failed:\t" + process.ExitCode.ToString() + "\t" + arguments + "\t" + error);
			}
		}
	}
}
