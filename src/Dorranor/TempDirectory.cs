/*
 * Creates a uniquely named folder under the temp path and deletes it with everything inside on
 * Dispose; a repeated Dispose does nothing.
 */
using System;
using System.IO;

namespace Dorranor
{
	public class TempDirectory : IDisposable
	{
		public string Path;

		public TempDirectory()
		{
			Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path);
		}

		public void Dispose()
		{
			if (Directory.Exists(Path))
			{
				Directory.Delete(Path, true);
			}
		}
	}
}
