/*
 * Runs the Ftp client against a local vsftpd server on port 2121. Each test instance picks a
 * random remote folder under the root and creates a fresh local folder in the temp directory, so
 * tests do not touch one another's files. The tests cover uploads, downloads, listings, sizes and
 * deletes; parsing of UNIX long listings; appending only the part of a local file the server
 * lacks; and copying folders in either direction without overwriting files present on both sides.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Dorranor.Net;
using Xunit;

namespace Dorranor.Tests
{
    // Against vsftpd on localhost:2121 (tests/ftp/start.sh); each test works in folders of its own.
    public class FtpTests
    {
        readonly Ftp ftp = new Ftp("localhost:2121", "dorranor", "dorranor-ftp", false, false);
        /// <summary>
        /// The leading slash makes the path absolute; listings return it without the slash, hence
        /// dir.Substring(1).
        /// </summary>
        readonly string dir = "/t" + Guid.NewGuid().ToString("N");
        readonly string local = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dorranor-ftp", Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void ByKeyReadsCredentialsWithActiveModeAndSsl()
        {
            Directory.CreateDirectory(Config.ProgramData);
            // The file has a header row and a type row before its entries. The ftp entry names
            // port 2131 with trailing marker characters, so byKey reaches a different endpoint
            // than the ftp field does. The empty entry has a blank domain and password.
            File.WriteAllLines(Path.Combine(Config.ProgramData, "Credentials.txt"), new[] { "Key\tDomain\tUserName\tPassword", "String*\tString\tString\tString", "ftp\tlocalhost:2131*$\tdorranor\tdorranor-ftp", "empty\t\tu\t" });
            Ftp byKey = new Ftp("ftp");
            byKey.MakeDirectory(dir);
            byKey.UploadText("key", dir + "/k.txt");
            // ListDirectory returns paths relative to the root, without the leading slash.
            Assert.Equal(new[] { dir.Substring(1) + "/k.txt" }, byKey.ListDirectory(dir));
            // A key that is not in Credentials.txt throws as soon as the object is constructed.
            Assert.Throws<ApplicationException>(() => new Ftp("nokey"));
            Assert.Throws<System.Security.Authentication.AuthenticationException>(() => new Ftp("localhost:2121", "dorranor", "dorranor-ftp", false, true).ListDirectory("/")); // 2121's certificate is not trusted
            System.Net.NetworkCredential empty = Credentials.GetCredential("empty");
            // Blank fields come back as empty strings, not null.
            Assert.Equal(new[] { "u", "", "" }, new[] { empty.UserName, empty.Password, empty.Domain });
        }

        [Fact]
        public void FilesAndDirectoriesComeAndGo()
        {
            ftp.MakeDirectory(dir);
            ftp.MakeDirectory(dir + "/sub");
            ftp.UploadText("hello", dir + "/b c.txt");
            // Bytes 13, 10 and 255 check that transfers are binary, with no line-ending or
            // encoding change on the way up or down.
            File.WriteAllBytes(Path.Combine(local, "a.bin"), new byte[] { 0, 13, 10, 255 });
            ftp.UploadFile(Path.Combine(local, "a.bin"), dir + "/a.bin");

            Assert.Equal(new[] { "a.bin", "b c.txt", "sub" }, ftp.ListDirectory(dir).Select(Path.GetFileName));
            Assert.True(ftp.FileExists(dir + "/b c.txt"));
            Assert.False(ftp.FileExists(dir + "/none"));
            Assert.Equal(4, ftp.GetFileSize(dir + "/a.bin"));
            // A missing file reports size 0 instead of throwing.
            Assert.Equal(0, ftp.GetFileSize(dir + "/none"));
            ftp.DownloadFile(dir + "/a.bin", Path.Combine(local, "d.bin"));
            Assert.Equal(new byte[] { 0, 13, 10, 255 }, File.ReadAllBytes(Path.Combine(local, "d.bin")));

            DataTable details = Ftp.ParseDirectoryDetailsUNIX(ftp.ListDirectoryDetails(dir));
            // Rows are ordered here because the server's listing order is not relied on; the
            // folder's size is the 4096 the server reports.
            Assert.Equal(new[] { "a.bin:4:False", "b c.txt:5:False", "sub:4096:True" }, details.Rows.Cast<DataRow>().Select(r => r["FullName"] + ":" + r["Length"] + ":" + r["IsDirectory"]).OrderBy(s => s));
            // The files were just uploaded, so their time must fall within the last two minutes.
            Assert.InRange((DateTime)details.Rows[0]["LastWriteTime"], DateTime.Now.AddMinutes(-2), DateTime.Now);

            // Contents are removed first so that each folder is empty when it is removed.
            ftp.DeleteFile(dir + "/a.bin");
            ftp.DeleteFile(dir + "/b c.txt");
            ftp.RemoveDirectory(dir + "/sub");
            Assert.Empty(ftp.ListDirectory(dir));
            ftp.RemoveDirectory(dir);
            Assert.DoesNotContain(dir.Substring(1), ftp.ListDirectory("/"));
        }

        [Fact]
        public void ParseDirectoryDetailsUNIXReadsYearsAndTimes()
        {
            // One line carries a year and two carry a time of day; the name is everything after
            // the date field, so the double space in "my  dir" survives.
            DataTable table = Ftp.ParseDirectoryDetailsUNIX(new[]
            {
                "-rw-r--r--    1 user group        350 May 12  2016 .htaccess",
                "drwxr-xr-x    2 user group       4096 Jan  1 00:00 my  dir",
                "-rw-r--r--    1 user group          1 Dec 31 23:59 late",
            });
            // Columns are FullName, LastWriteTime, Length as a long, and IsDirectory; a date with
            // a year and no time gives midnight.
            Assert.Equal(new object[] { ".htaccess", new DateTime(2016, 5, 12), 350L, false }, table.Rows[0].ItemArray);
            Assert.Equal(new object[] { "my  dir", new DateTime(DateTime.Now.Year, 1, 1), 4096L, true }, table.Rows[1].ItemArray);
            // Time-of-day lines carry no year: Jan 1 00:00 is read in the current year, but Dec 31
            // 23:59 in the previous one.
            Assert.Equal(new DateTime(DateTime.Now.Year - 1, 12, 31, 23, 59, 0), table.Rows[2]["LastWriteTime"]);
            // A line that stops after the day has no time or name, so parsing throws.
            Assert.Throws<ApplicationException>(() => Ftp.ParseDirectoryDetailsUNIX(new[] { "-rw-r--r-- 1 user group 1 Dec 31" }));
        }

        [Fact]
        public void AppendFileSendsOnlyTheMissingTail()
        {
            string file = Path.Combine(local, "log.txt");
            ftp.MakeDirectory(dir);
            // The remote copy starts at 5 bytes and the local file will hold 11, so the first
            // append sends the 6-byte tail " world".
            ftp.UploadText("hello", dir + "/log.txt");
            // FileShare.Read keeps the file open by this writer while AppendFile reads it.
            using (StreamWriter writer = new StreamWriter(new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.Read)))
            {
                writer.Write("hello world");
                // Flush puts the bytes on disk before AppendFile measures the local size.
                writer.Flush();
                Assert.Equal(6, ftp.AppendFile(file, dir + "/log.txt")); // while the file is still open for writing
            }
            // The sizes now match, so nothing is sent.
            Assert.Equal(0, ftp.AppendFile(file, dir + "/log.txt"));
            ftp.DownloadFile(dir + "/log.txt", Path.Combine(local, "back.txt"));
            Assert.Equal("hello world", File.ReadAllText(Path.Combine(local, "back.txt")));
            // The local file is now shorter than the remote one, 2 bytes against 11, so it cannot
            // be appended and the call throws.
            File.WriteAllText(file, "hi");
            Assert.Throws<ApplicationException>(() => ftp.AppendFile(file, dir + "/log.txt"));
        }

        [Fact]
        public void DirectoriesCopyOnlyWhatTheOtherSideLacks()
        {
            // The remote side has r.txt and both.txt, the local side has l.txt and both.txt, and
            // the two both.txt files hold different text.
            ftp.MakeDirectory(dir);
            ftp.UploadText("remote", dir + "/r.txt");
            ftp.UploadText("remote both", dir + "/both.txt");
            File.WriteAllText(Path.Combine(local, "l.txt"), "local");
            File.WriteAllText(Path.Combine(local, "both.txt"), "local both");

            using (new FileStream(Path.Combine(local, "l.txt"), FileMode.Open, FileAccess.Write, FileShare.Read)) // still open for writing
            {
                // Only l.txt is missing on the server; the open handle shows the upload can read a
                // file that a writer still holds.
                Assert.Equal(1, ftp.UploadDirectory(local, dir));
            }
            // Only r.txt comes down. both.txt keeps its local text and its remote size of 11
            // bytes, so neither side's copy is overwritten.
            Assert.Equal(1, ftp.DownloadDirectory(dir, local));
            Assert.Equal("remote", File.ReadAllText(Path.Combine(local, "r.txt")));
            Assert.Equal("local both", File.ReadAllText(Path.Combine(local, "both.txt")));
            Assert.Equal(5, ftp.GetFileSize(dir + "/l.txt"));
            Assert.Equal(11, ftp.GetFileSize(dir + "/both.txt"));
        }
    }
}
