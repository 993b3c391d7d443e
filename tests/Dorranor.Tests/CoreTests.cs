/*
 * Tests core helpers that need no network: Maths random and complex functions, Periods names and
 * ranges, and the Parameters encoding (inline values, temp files, 7z archives, result arrays and
 * short text). It also covers SimpleEncoding type guessing and round trips, and TextTable reading
 * and writing. Expected values rest on fixed Random seeds and fixed dates, so they are the same on
 * every run.
 */
using System;
using System.Data;
using System.IO;
using System.Numerics;
using System.Text;
using Dorranor.Data;
using Xunit;

namespace Dorranor.Tests
{
    public class CoreTests
    {
        [Fact]
        public void Maths()
        {
            // NextUInt64 on Random(1) must equal eight bytes from NextBytes on a fresh Random(1),
            // so the value is built from one eight-byte draw.
            Assert.Equal(BitConverter.ToUInt64(Bytes(8, 1), 0), Dorranor.Maths.NextUInt64(new Random(1)));
            Assert.Equal(BitConverter.ToInt64(Bytes(8, 2), 0), Dorranor.Maths.NextInt64(new Random(2)));
            Assert.Equal(25.0, Dorranor.Maths.ModulusSquared(new Complex(3, 4)));
            // A real part off by 0.0001 must count as close and one off by 0.01 must not.
            Assert.True(Dorranor.Maths.IsCloseTo(new Complex(1, 1), new Complex(1.0001, 1)));
            Assert.False(Dorranor.Maths.IsCloseTo(new Complex(1, 1), new Complex(1.01, 1)));
            Assert.True(Dorranor.Maths.IsCloseTo(new Complex(-1, 0), Dorranor.Maths.Pow(new Complex(0, 1), 2)));
            Assert.True(Dorranor.Maths.IsCloseTo(Complex.Pow(new Complex(1, 2), new Complex(0.5, 1)), Dorranor.Maths.Power(new Complex(1, 2), new Complex(0.5, 1))));
        }

        private static byte[] Bytes(int count, int seed)
        {
            byte[] buffer = new byte[count];
            new Random(seed).NextBytes(buffer);
            return buffer;
        }

        [Fact]
        public void PeriodNamesAndRanges()
        {
            DateTime date = new DateTime(2026, 5, 14, 9, 7, 30); // a Thursday
            // Indexed by each PeriodSize's numeric value, so renumbering the enum breaks the test;
            // W11 is the Monday of the Thursday's week.
            string[] expected = { "N07-09-14", "H09-14", "D14-05-2026", "W11-05-2026", "M05-2026", "Q2-2026", "Y2026" };
            foreach (Periods.PeriodSize size in Enum.GetValues(typeof(Periods.PeriodSize)))
            {
                Assert.Equal(expected[(int)size], Periods.PeriodName(size, date));
            }
            // The quarter range is expected to run from the start of the date's quarter to the
            // start of the next; the week range from its Monday to the next Monday.
            Assert.Equal(new[] { new DateTime(2026, 4, 1), new DateTime(2026, 7, 1) }, Periods.Range(Periods.PeriodSize.Quarter, date, new DateTime(2026, 9, 30)));
            Assert.Equal(new[] { new DateTime(2026, 5, 11), new DateTime(2026, 5, 18) }, Periods.Range(Periods.PeriodSize.Week, date, new DateTime(2026, 5, 18)));
        }

        [Fact]
        public void ParametersEncodeValuesArraysAndFiles()
        {
            DateTime when = new DateTime(2026, 1, 2, 3, 4, 5);
            object[] decoded = Parameters.DecodeParameters(Parameters.EncodeParameters(new object[] { 42, "text", when, null, new object[] { 1, "a" } }, false, false));
            Assert.Equal(new object[] { 42, "text", when, null, new object[] { 1, "a" } }, decoded);

            // A byte array is not inline: element 0 starts with "@" and its type name, element 1
            // names a file in ProgramData's Temp folder.
            string[] raw = Parameters.EncodeParameter(new byte[] { 1, 2, 3 }, false, false);
            Assert.StartsWith("@System.Byte[]", raw[0]);
            Assert.True(File.Exists(Path.Combine(Config.ProgramData, "Temp", raw[1])));
            Assert.Equal(new byte[] { 1, 2, 3 }, Parameters.DecodeParameter(raw));

            // The three sizes step through the encodings: 100 characters stay inline as serialized
            // text, MinUploadLength characters go to a .txt file, and MinCompressLength characters
            // go to a .txt.7z archive, or a plain .txt when the last argument is true.
            string small = new string('s', 100);
            Assert.Equal(small, Serialization.Read(Parameters.EncodeParameter(small, true, false)[1], typeof(string)));

            string large = new string('l', (int)Parameters.MinUploadLength);
            string[] file = Parameters.EncodeParameter(large, true, false);
            Assert.EndsWith(".txt", file[1]);
            Assert.Equal(large, Parameters.DecodeParameter(file));

            string huge = new string('h', (int)Parameters.MinCompressLength);
            string[] packed = Parameters.EncodeParameter(huge, true, false);
            Assert.EndsWith(".txt.7z", packed[1]);
            Assert.Equal(huge, Parameters.DecodeParameter(packed));
            string relative = Guid.NewGuid().ToString("N"); // a relative folder is the current folder's
            // The "@" mark makes GetProgramDataTempFile resolve the archive into Temp; the
            // extracted file must be named as the archive without .7z.
            Archive.Extract(WebServices.GetProgramDataTempFile("@" + packed[1]), relative);
            Assert.True(File.Exists(Path.Combine(relative, Path.GetFileNameWithoutExtension(packed[1]))));
            Directory.Delete(relative, true);
            Assert.EndsWith(".txt", Parameters.EncodeParameter(huge, true, true)[1]);

            string[] results = Parameters.EncodeResultsArray(new string[][] { Parameters.EncodeParameter(7, false, false), Parameters.EncodedNull }, false, false);
            Assert.Equal(new object[] { 7, null }, Parameters.DecodeParameter(results));

            // ShortText cuts a file reference, "@" included, and a long string to 32 characters,
            // and shows EncodedNull as null.
            Assert.Equal(("@" + file[1]).Substring(0, 32) + ", 5, null, " + new string('x', 32), Parameters.ShortText(new string[][] { file, Parameters.EncodeParameter(5, false, false), Parameters.EncodedNull, Parameters.EncodeParameter(new string('x', 40), false, false) }));
            Assert.Equal("Int32[]", Parameters.ShortText(new object[] { new int[0] }));
        }

        [Fact]
        public void SimpleEncodingRules()
        {
            Assert.Equal(typeof(int), SimpleEncoding.Guess("12"));
            Assert.Equal(typeof(long), SimpleEncoding.Guess("12345678901"));
            Assert.Equal(typeof(double), SimpleEncoding.Guess("1.5"));
            Assert.Equal(typeof(bool), SimpleEncoding.Guess("True"));
            Assert.Equal(typeof(DateTime), SimpleEncoding.Guess("2026-05-14T09:07:30"));
            Assert.Equal(typeof(string), SimpleEncoding.Guess("abc"));
            // Each value is encoded and decoded by its type's short name and must come back equal,
            // a UTC DateTime and a float included.
            object[] values = { 0.1, 1.5f, new DateTime(2026, 5, 14, 9, 7, 30, DateTimeKind.Utc), TimeSpan.FromMinutes(90), Guid.NewGuid(), 'c', 12.5m, (byte)7 };
            foreach (object value in values)
            {
                string typeName = value.GetType().Name;
                Assert.True(SimpleEncoding.IsSimple(value.GetType()));
                Assert.Equal(value, SimpleEncoding.Decode(SimpleEncoding.Encode(value, typeName), typeName));
            }
            Assert.False(SimpleEncoding.IsSimple(typeof(string[])));
            Assert.Throws<ApplicationException>(() => SimpleEncoding.Decode("x", "String[]"));
        }

        [Fact]
        public void TextTableWriteReadAndKeys()
        {
            // The header and type rows hold empty fields and the data rows are shorter than the
            // header; a missing value must read as DBNull and the * key must let Rows.Find work.
            DataTable table = TextTable.ReadText("Things", new[] { "Name\t\tCount\tWhen", "String*\tInt32\t\tDateTime", "a\t1\t2026-05-14T09:07:30", "b\t\t" });
            Assert.Equal(DBNull.Value, table.Rows.Find("b")["Count"]);
            Assert.Equal(new DateTime(2026, 5, 14, 9, 7, 30), table.Rows.Find("a")["When"]);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            TextTable.Write(path, table, Encoding.UTF8);
            DataTable read = TextTable.ReadFile(path);
            File.Delete(path);
            Assert.Equal("Name", read.PrimaryKey[0].ColumnName);
            // Reading the written file back gives the int 1, so the type row survives the write.
            Assert.Equal(1, read.Rows.Find("a")["Count"]);
            Assert.Equal(DBNull.Value, read.Rows.Find("b")["When"]);
        }
    }
}
