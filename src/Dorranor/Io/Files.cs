/*
 * Small file and stream helpers; the readers start at the stream's current position, and
 * ReadAllText disposes the stream along with its reader.
 */
using System;
using System.IO;
using System.Text;

namespace Dorranor.Io
{
    public class Files
    {
        public static long FileLength(string path)
        {
            return new FileInfo(path).Length;
        }

        public static string ReadAllText(Stream stream, Encoding encoding)
        {
            using (StreamReader reader = new StreamReader(stream, encoding))
            {
                return reader.ReadToEnd();
            }
        }

        public static byte[] ReadAllBytes(Stream stream)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        /// <summary>
        /// The path when no file has it, else the first free "name (n).ext" beside it.
        /// </summary>
        public static string UniqueExistingName(string path)
        {
            string directory = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);

            // For "a.txt" it tries "a (1).txt", then "a (2).txt", and so on, each time from the
            // original name, until one does not exist.
            for (int n = 1; File.Exists(path); n++)
            {
                path = Path.Combine(directory, name + " (" + n.ToString() + ")" + extension);
            }

            return path;
        }
    }
}
