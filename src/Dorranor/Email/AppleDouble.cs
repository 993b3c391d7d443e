/*
 * Loads an AppleSingle or AppleDouble container into public fields. Load reads the whole file,
 * walks its entry table and copies each entry's bytes out, with ReadInt32 decoding the big-endian
 * offsets and lengths. It keeps the data fork, resource fork, file name, and Finder type and
 * creator, and skips other entry ids.
 */
using System;
using System.IO;
using System.Text;

namespace Dorranor.Email
{
    public class AppleDouble
    {
        public byte[] DataFork = new byte[0];
        public byte[] ResourceFork = new byte[0];
        public string FileName = "";
        public byte[] FileNameData = new byte[0];
        public byte[] FileType = new byte[4];
        public byte[] CreatorCode = new byte[4];

        //
        // AppleSingle / AppleDouble (RFC 1740): magic, version, 16 filler bytes, entry count,
        // then entries of id, offset and length; all big-endian.
        //
        public void Load(string filename)
        {
            byte[] data = File.ReadAllBytes(filename);
            // Big-endian entry count right after the 24-byte header; bytes 0x00 0x03 give three
            // 12-byte entries starting at offset 26.
            int count = (data[24] << 8) | data[25];
            for (int i = 0; i < count; i++)
            {
                int entry = 26 + i * 12;
                int id = ReadInt32(data, entry);
                byte[] value = new byte[ReadInt32(data, entry + 8)];
                Array.Copy(data, ReadInt32(data, entry + 4), value, 0, value.Length);
                switch (id)
                {
                    case 1:
                        DataFork = value;
                        break;
                    case 2:
                        ResourceFork = value;
                        break;
                    case 3:
                        FileNameData = value;
                        FileName = Encoding.GetEncoding("macintosh").GetString(value);
                        break;
                    // Finder info: the first four bytes are the file type, the next four the
                    // creator code.
                    case 9:
                        Array.Copy(value, 0, FileType, 0, 4);
                        Array.Copy(value, 4, CreatorCode, 0, 4);
                        break;
                }
            }
        }

        private static int ReadInt32(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }
}
