/*
 * Exercises the mail reader on small .eml texts written into a temporary folder.
 * ReadSimpleMailMessage fills one SimpleMailMessage and is called several times on the same
 * instance, so each call must replace the previous message's values rather than merge with them.
 * SaveAttachments walks the MIME tree into a DataTable with one row per part and, given a folder,
 * writes the parts there. The AppleDouble cases check that an applefile part and its data part
 * come out together as one MacBinary file.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Dorranor.Email;
using Xunit;

namespace Dorranor.Tests
{
    public class EmailTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own TempDirectory,
        /// disposed when the test ends.
        /// </summary>
        readonly TempDirectory temp = new TempDirectory();

        /// <summary>
        /// Three parts: an unnamed text body, a base64 text part with a Content-ID, and an
        /// octet-stream with the same name; the colon in that name is not allowed in a Windows file
        /// name.
        /// </summary>
        const string Parts = "Content-Type: multipart/mixed; boundary=b\n\n--b\nContent-Type: text/plain\n\nbody\n"
            + "--b\nContent-Type: text/plain; name=\"a:b.txt\"\nContent-ID: <c1@x>\nContent-Transfer-Encoding: base64\n\naGk=\n"
            + "--b\nContent-Type: application/octet-stream; name=\"a:b.txt\"\n\nxyz\n--b--\n";

        public void Dispose()
        {
            temp.Dispose();
        }

        string Eml(string name, string text)
        {
            string path = Path.Combine(temp.Path, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Converts a UTC time on 2024-01-01 to local time, the form the reader reports, so the
        /// asserts hold in any time zone.
        /// </summary>
        static DateTime Utc(int hour, int minute)
        {
            return new DateTimeOffset(2024, 1, 1, hour, minute, 0, TimeSpan.Zero).LocalDateTime;
        }

        [Fact]
        public void ReadSimpleMailMessageFallsBackOnXHeadersAndMendsBadDates()
        {
            SimpleMailMessage simple = new SimpleMailMessage();
            // No From, To or Date header: From and Reply-To fall back to X-Sender and To falls
            // back to X-Receiver, only the first Return-Path is kept, and the Received header's
            // time becomes ReceivedTime.
            CDOSYS.ReadSimpleMailMessage(simple, Eml("1.eml", "X-Sender: s@x.org\nX-Receiver: r@y.org\nReturn-Path: <p1@x.org>\n"
                + "Return-Path: <p2@x.org>\nReceived: by b; Mon, 1 Jan 2024 10:00:00 +0000\nCc: \"C\" <c@y.org>, d@y.org\n"
                + "Subject: S\nContent-Type: text/html\n\n<b>hi</b>"), null);
            Assert.Equal(new[] { "s@x.org", "r@y.org", "s@x.org", "<p1@x.org>", "S", "<b>hi</b>" },
                new[] { simple.From, simple.To, simple.ReplyTo, simple.ReturnPath, simple.Subject, simple.HTMLBody });
            Assert.Equal(new[] { "c@y.org", "d@y.org" }, simple.CCAddress);
            Assert.Equal(new[] { "p1@x.org" }, simple.ReturnPaths);
            Assert.Empty(simple.BCCAddress);
            Assert.Empty(simple.Attachments);
            Assert.Equal(Utc(10, 0), simple.ReceivedTime);
            // With no Date header, SentOn is set one minute before the received time, so 10:00
            // gives 9:59.
            Assert.Equal(Utc(9, 59), simple.SentOn);

            // Same instance again: From now comes from its own header, and X-Sender appears only
            // in XSender.
            CDOSYS.ReadSimpleMailMessage(simple, Eml("2.eml", "From: A <a@x.org>\nTo: b@y.org\nReply-To: r@x.org\nX-Sender: s@x.org\n"
                + "Date: Mon, 1 Jan 2024 09:00:00 +0000\n\ntext"), null);
            Assert.Equal(new[] { "A <a@x.org>", "s@x.org", "text" }, new[] { simple.From, simple.XSender, simple.TextBody });
            Assert.Equal(new[] { "a@x.org" }, simple.FromAddress);
            Assert.Equal(new[] { "r@x.org" }, simple.ReplyToAddress);
            // No Received header: ReceivedTime is set one minute after the 9:00 Date, giving 9:01.
            Assert.Equal(Utc(9, 1), simple.ReceivedTime);

            // "<>" yields no return path, and this message has no date in any header.
            string undated = Eml("3.eml", "Return-Path: <>\nFrom: a@x.org\nTo: b@y.org\nSubject: ping\n");
            CDOSYS.ReadSimpleMailMessage(simple, undated, null);
            // A message with no body gives empty strings, not null.
            Assert.Equal(new[] { "ping", "", "" }, new[] { simple.Subject, simple.TextBody, simple.HTMLBody });
            Assert.Empty(simple.ReturnPaths);
            // With no date at all, the file's creation time becomes ReceivedTime.
            Assert.Equal(File.GetCreationTime(undated), simple.ReceivedTime);
            Assert.Equal(simple.ReceivedTime.AddMinutes(-1), simple.SentOn);
        }

        [Fact]
        public void ReadSimpleMailMessageSavesAttachmentsUnderUniqueLegalNamesAndDeletesUnnamedParts()
        {
            SimpleMailMessage simple = new SimpleMailMessage();
            // Passing a folder makes the reader save the parts into it.
            CDOSYS.ReadSimpleMailMessage(simple, Eml("m.eml", "Subject: A\n" + Parts), temp.Path);
            // Rows follow document order: the multipart root with no file, size 0, depth 0 and 3
            // body parts; the body saved as _EmailBody.txt with 4 bytes; then the named parts,
            // with ':' turned into '_' and the second copy numbered " (1)" to keep it unique.
            // FileName holds "cid:" plus the Content-ID when the part has one, otherwise the name.
            Assert.Equal(new[] { "|0|0||multipart/mixed|3", "_EmailBody.txt|4|1||text/plain|0", "a_b.txt|2|1|cid:c1@x|text/plain|0",
                "a_b (1).txt|3|1|a:b.txt|application/octet-stream|0" }, simple.AttachmentsTable.Rows.Cast<DataRow>().Select(row =>
                Path.GetFileName(row["Path"] as string) + "|" + row["Size"] + "|" + row["Depth"] + "|" + row["FileName"] + "|" + row["ContentMediaType"] + "|" + row["BodyPartsCount"]));
            // The body's file is gone afterwards; only named parts stay on disk.
            Assert.False(File.Exists(Path.Combine(temp.Path, "_EmailBody.txt")));
            // Attachments holds one entry of path, name or cid, and media type for each named
            // part, and leaves out the body.
            Assert.Equal(new[] { Path.Combine(temp.Path, "a_b.txt"), "cid:c1@x", "text/plain" }, simple.Attachments[0]);
            Assert.Equal("xyz", File.ReadAllText(simple.Attachments[1][0]));
            Assert.Equal(2, simple.Attachments.Length);
            // The third argument is a prefix put in front of every saved file name; row 1 is the
            // body part.
            Assert.Equal("p-_EmailBody.txt", Path.GetFileName((string)CDOSYS.SaveAttachments(Eml("p.eml", Parts), temp.Path, "p-").Tables[0].Rows[1]["Path"]));
        }

        /// <summary>
        /// Puts the given second part after an applefile part. dataPart must end with a newline,
        /// because the closing boundary follows it directly.
        /// </summary>
        static string AppleDouble(string dataPart)
        {
            return "Content-Type: multipart/appledouble; boundary=a\n\n--a\nContent-Type: application/applefile\n"
                + "Content-Transfer-Encoding: base64\n\nAAUWBwACAAAAAAAAAAAAAAAAAAAAAAAAAAMAAAADAAAAPgAAAAUAAAAJAAAAQwAAACAAAAACAAAAYwAAAANhLnR4dFRF"
                + "WFR0dHh0AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAUkVT\n" + dataPart + "--a--\n";
        }

        [Fact]
        public void SaveAttachmentsWritesAnAppleDoubleAsMacBinary()
        {
            // The appledouble pair comes back as one row, and its file gets a .bin suffix.
            DataTable table = CDOSYS.SaveAttachments(Eml("m.eml", AppleDouble("--a\nContent-Type: text/plain; name=\"a.txt\"\n\nhello\n")), temp.Path).Tables[0];
            byte[] bin = File.ReadAllBytes((string)table.Rows[0]["Path"]);
            Assert.Equal(Path.Combine(temp.Path, "a.txt.bin"), table.Rows[0]["Path"]);
            // 384 bytes: a 128-byte header, then the 5-byte data fork at 128 and the 3-byte
            // resource fork at 256, each padded to a 128-byte block.
            Assert.Equal(384, bin.Length);
            // Byte 0 is zero, byte 1 is the name's length, and the name "a.txt" follows.
            Assert.Equal(new byte[] { 0, 5, (byte)'a', (byte)'.', (byte)'t', (byte)'x', (byte)'t', 0 }, bin.Take(8));
            // File type and creator are at offset 65.
            Assert.Equal("TEXTttxt", System.Text.Encoding.ASCII.GetString(bin, 65, 8));
            // The data fork length (5) and resource fork length (3) are big-endian values starting
            // at offset 83.
            Assert.Equal(new byte[] { 0, 0, 0, 5, 0, 0, 0, 3 }, bin.Skip(83).Take(8));
            Assert.Equal(new byte[] { 130, 129, 0x70, 0x14 }, bin.Skip(122).Take(4)); // versions, then the CRC of bytes 0-123
            Assert.Equal("hello", System.Text.Encoding.ASCII.GetString(bin, 128, 5));
            Assert.Equal("RES", System.Text.Encoding.ASCII.GetString(bin, 256, 3));
        }

        [Fact]
        public void AppleDoubleNeedsTwoPartsAndAFileName()
        {
            // With an empty data part only the applefile part exists, and the message ends with a
            // tab and the part count.
            Exception e = Assert.Throws<ApplicationException>(() => CDOSYS.SaveAttachments(Eml("1.eml", AppleDouble("")), temp.Path));
            Assert.Equal("appledouble does not have 2 parts:\t1", e.Message);
            // A data part with no Content-Type gives no name to take.
            e = Assert.Throws<ApplicationException>(() => CDOSYS.SaveAttachments(Eml("2.eml", AppleDouble("--a\n\nhello\n")), temp.Path));
            Assert.Equal("No filename found in appledouble data.", e.Message);
        }
    }
}
