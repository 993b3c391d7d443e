/*
 * Tests the call layer: building CallMethod and CallSet from command-line style arguments, writing
 * a call with CallText and reading it back, invoking and finding members through Reflections,
 * searching and describing methods, and running calls here with Call.Now. Args builds the argument
 * dictionary from alternating names and values. Some tests write under Config.ProgramData and
 * beside the test assembly, so those folders must be writable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using Xunit;

namespace Dorranor.Tests
{
    public class CallTests
    {
        private static Dictionary<string, List<string>> Args(params string[] pairs)
        {
            var arguments = new Dictionary<string, List<string>>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                // Each value is split on spaces, e.g. "5 abc" gives ["5", "abc"]; a name given
                // twice keeps its last value.
                arguments[pairs[i]] = new List<string>(pairs[i + 1].Split(' '));
            }
            return arguments;
        }

        [Fact]
        public void CallMethodFromArguments()
        {
            // parameters fills positions 0 and 1 and parameters3Int64 fills position 3 as a long,
            // so position 2 is expected back as null; constructor1 likewise fills only constructor
            // argument 1.
            CallMethod method = new CallMethod(Args("host", "localhost", "queue", "work", "assembly", "Dorranor", "type", "Dorranor.Periods", "method", "PeriodName",
                "flags", "InProcess,LargeResult", "index", "1", "parameters", "5 abc", "parameters3Int64", "7", "constructor1", "2026-05-14"));
            Assert.Equal("localhost:work", method.Address);
            Assert.Equal(CallFlags.InProcess | CallFlags.LargeResult, method.Flags);
            Assert.Equal(1, method.PrevResultParamIndex);
            Assert.Equal(new object[] { 5, "abc", null, 7L }, Parameters.DecodeParameters(method.Parameters));
            Assert.Equal(new object[] { null, new DateTime(2026, 5, 14) }, Parameters.DecodeParameters(method.ConstructorArguments));

            // An empty name carries the shorthand assembly, type, method, then parameters; the
            // test expects "2" back as an int and "x" as a string.
            CallSet shorthand = new CallSet(new CallMethod(Args("", "Dorranor Dorranor.Maths Pow 2 x")));
            Assert.Equal("Pow", shorthand.CurrentMethod.Method);
            Assert.Equal(new object[] { 2, "x" }, Parameters.DecodeParameters(shorthand.CurrentMethod.Parameters));

            // Each of these argument sets must throw: shorthand together with a separate host,
            // shorthand naming only assembly and type, and an unknown flag name.
            Assert.Throws<ApplicationException>(() => new CallMethod(Args("", "A T M", "host", "h")));
            Assert.Throws<ApplicationException>(() => new CallMethod(Args("", "A T")));
            Assert.Throws<ApplicationException>(() => new CallSet(Args("", "A T")));
            Assert.Throws<ApplicationException>(() => new CallMethod(Args("method", "M", "flags", "Bogus")));
        }

        [Fact]
        public void CallTextWriteThenRead()
        {
            CallMethod method = new CallMethod("localhost:work", "Dorranor", "Dorranor.Text", "Split", new object[] { 3, null, new[] { "a", "b" }, "" }, CallFlags.InProcess | CallFlags.LargeResult);
            // Adds a third element, "count", to the encoded parameter 0 so the test can check that
            // Write2 and Read keep it.
            method.Parameters[0] = new[] { method.Parameters[0][0], method.Parameters[0][1], "count" };
            CallSet set = new CallSet(method);

            CallMethod read = CallText.Read(set.Write2());

            Assert.Equal("work", read.Queue);
            Assert.Equal("Split", read.Method);
            Assert.Equal(method.Flags, read.Flags);
            Assert.Equal("count", read.Parameters[0][2]);
            Assert.Equal(new object[] { 3, null, new[] { "a", "b" }, "" }, Parameters.DecodeParameters(read.Parameters));
        }

        [Fact]
        public void ReflectionsInvokeAndFind()
        {
            Assert.Equal("Y2026", Reflections.Invoke("Dorranor", "Dorranor.Periods", "PeriodName", new object[] { Periods.PeriodSize.Year, new DateTime(2026, 3, 1) }));
            // Invoke with constructor arguments: a StringBuilder built from "abc" gives its Length
            // property, 3.
            Assert.Equal(3, Reflections.Invoke("mscorlib", "System.Text.StringBuilder", "Length", null, new object[] { "abc" }));
            Assert.Equal(Parameters.EncodedNull, Reflections.Invoke("Dorranor", "Dorranor.Parameters", "EncodedNull"));
            Assert.Equal(typeof(Call).Assembly, Reflections.FindAssembly("Dorranor"));

            var missing = Assert.Throws<ApplicationException>(() => Reflections.FindType("NoSuchAssembly", "X.Y"));
            Assert.Contains("NoSuchAssembly", missing.Message);
            // A lone null argument matches more than one ShortText overload, as CoreTests calls it
            // with both string[][] and object[], so the error must say Ambiguous.
            Assert.Contains("Ambiguous", Assert.Throws<ApplicationException>(() => Reflections.Invoke("Dorranor", "Dorranor.Parameters", "ShortText", new object[] { null })).Message);
            Assert.Throws<ApplicationException>(() => Reflections.Invoke("Dorranor", "Dorranor.Periods", "NoSuchMethod"));
        }

        [Fact]
        public void ReflectionsFindAssemblyBesideAndInApplications()
        {
            // A copy of some DLL under a new name beside Dorranor's own assembly must be found by
            // that name.
            string beside = Path.Combine(Path.GetDirectoryName(typeof(Call).Assembly.Location), "DorranorBeside.dll");
            File.Copy(typeof(Xunit.Assert).Assembly.Location, beside, true);
            Assert.NotNull(Reflections.FindAssembly("DorranorBeside"));

            string directory = Path.Combine(Config.ProgramData, "Apps", "DorranorApp");
            Directory.CreateDirectory(directory);
            File.Copy(typeof(Xunit.FactAttribute).Assembly.Location, Path.Combine(directory, "DorranorApp.dll"), true);
            // TextTable layout: column names, then types with * on the key column, then one row
            // per application.
            File.WriteAllLines(Path.Combine(Config.ProgramData, "Applications.txt"), new[] { "Name\tApplicationType\tDirectory", "String*\tString\tString", "DorranorApp\tProgram\t" + directory });
            Assert.Equal(directory, Config.ApplicationDirectory("DorranorApp"));
            Assert.Null(Config.ApplicationDirectory("Nothing", true));
            Assert.Throws<ApplicationException>(() => Config.ApplicationDirectory("Nothing"));
            Assert.NotNull(Reflections.FindAssembly("DorranorApp"));
        }

        [Fact]
        public void ReflectionsSearchAndMembers()
        {
            DataTable found = Reflections.Search("period name").Tables[0];
            Assert.Single(found.Select("Method = 'PeriodNameRaw'"));
            // A search by machine name must give as many rows as the local one, with Parameters as
            // string[][] whose first entry has "periodSize" at index 2.
            DataTable remote = Reflections.Search(Environment.MachineName, "period name").Tables[0];
            Assert.Equal(found.Rows.Count, remote.Rows.Count);
            Assert.Equal("periodSize", ((string[][])remote.Rows[0]["Parameters"])[0][2]);

            DataTable members = Reflections.MethodMembers("Dorranor", "Dorranor.Periods", "PeriodName").Tables[0];
            Assert.Equal(2, members.Rows.Count);
            Assert.True((bool)members.Rows[1]["IsConstructor"]);

            Assert.Equal(new[] { "Range", "PeriodName", "PeriodNameRaw", "RoundDown" }, Reflections.MethodNames(typeof(Periods)));

            CallMethod method = new CallMethod("localhost:work", "Dorranor", "Dorranor.Periods", "PeriodName");
            string text = Reflections.WriteTextFields(method);
            Assert.Equal("Host:localhost, Queue:work, Assembly:Dorranor, Type:Dorranor.Periods, Method:PeriodName, PrevResultParamIndex:-1, ManagedResultsIndex:0", text);
            CallMethod read = new CallMethod();
            Reflections.ReadTextFields(read, text + ", Removed:1"); // a field the type no longer has is skipped
            Assert.Equal(text, Reflections.WriteTextFields(read));
        }

        [Fact]
        public void CallNowHereAndElsewhere()
        {
            // MinUploadLength characters is where CoreTests sees an encoded string move to a file,
            // so this call uses that path with both Large flags; "." also counts as here, and a
            // host that is not must be named in the error.
            string large = new string('z', (int)Parameters.MinUploadLength);
            Assert.Equal(large + large, Call.Now("localhost", "mscorlib", "System.String", "Concat", new object[] { large, large }, CallFlags.LargeParameters | CallFlags.LargeResult));
            Assert.Equal("M05-2026", Call.Now(".", "Dorranor", "Dorranor.Periods", "PeriodName", new object[] { Periods.PeriodSize.Month, new DateTime(2026, 5, 3) }));
            Assert.Contains("elsewhere", Assert.Throws<ApplicationException>(() => Call.Now("elsewhere", "Dorranor", "Dorranor.Periods", "PeriodName", null)).Message);
        }
    }
}
