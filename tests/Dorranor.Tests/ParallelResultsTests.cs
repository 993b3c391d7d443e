/*
 * Checks that results of calls reach a further call, either gathered from a batch by
 * ParallelResults or handed along a chain by Call.Run, and in both cases the last call is this
 * class's static Collect. Collect puts what it receives into a static BlockingCollection, and Next
 * takes from it with a 30-second wait. Each test instance opens the service host from
 * ParallelResults.Host and closes it on disposal. A third test checks that a call addressed to a
 * queue is sent there rather than run.
 */
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Text;
using Xunit;

namespace Dorranor.Tests
{
    public class ParallelResultsTests : IDisposable
    {
        /// <summary>
        /// Static, because the calls reach Collect through its type and method name, with no
        /// instance.
        /// </summary>
        private static BlockingCollection<object> Collected = new BlockingCollection<object>();
        private readonly ServiceHost host = ParallelResults.Host();

        /// <summary>
        /// The batch's result call receives all the results as one array.
        /// </summary>
        public static void Collect(object[] values)
        {
            Collected.Add(values);
        }

        public static void Collect(string value)
        {
            Collected.Add(value);
        }

        public void Dispose()
        {
            host.Close();
        }

        private static object Next()
        {
            object value;
            // The test fails if nothing arrives within 30 seconds.
            Assert.True(Collected.TryTake(out value, TimeSpan.FromSeconds(30)));
            return value;
        }

        private static CallMethod Method(string type, string method, object[] parameters, object[] constructorArguments, CallFlags flags, int index)
        {
            // The assembly is picked from the type's prefix; other types, such as StringBuilder,
            // are looked up in mscorlib.
            string assembly = type.StartsWith("Dorranor.Tests") ? "Dorranor.Tests" : type.StartsWith("Dorranor") ? "Dorranor" : "mscorlib";
            return new CallMethod(Environment.MachineName, assembly, type, method, parameters, constructorArguments, flags, index);
        }

        [Fact]
        public void BatchResultsReachTheResultsCall()
        {
            CallSet[] calls = new CallSet[3];
            for (int i = 0; i < calls.Length; i++)
            {
                // Year-sized period names for 2020, 2021 and 2022.
                calls[i] = new CallSet(Method("Dorranor.Periods", "PeriodName", new object[] { Periods.PeriodSize.Year, new DateTime(2020 + i, 6, 1) }, null, CallFlags.None, -1));
            }
            // The null is the placeholder where the array of results goes.
            CallSet resultCall = new CallSet(Method("Dorranor.Tests.ParallelResultsTests", "Collect", new object[] { null }, null, CallFlags.None, 0));

            Assert.NotNull(ParallelResults.New("years", calls, resultCall));
            // The results arrive in call order as one array.
            Assert.Equal(new object[] { "Y2020", "Y2021", "Y2022" }, Next());

            // Removing the result call's parameter index makes New refuse it.
            resultCall.CurrentMethod.PrevResultParamIndex = -1;
            Assert.Throws<ApplicationException>(() => ParallelResults.New("years", calls, resultCall));
            // SubmitResult with an unknown key finds no row to update.
            Assert.Contains("row not found", Assert.Throws<ApplicationException>(() => new ParallelResults().SubmitResult(new string[0], "no-such-key", 0)).Message);
        }

        [Fact]
        public void ChainedResultGoesIntoParameterOrConstructorArgument()
        {
            // PeriodName for February 2026 gives "M02-2026", which goes into Collect's null
            // parameter.
            Call.Run(new CallSet(new[] {
                Method("Dorranor.Periods", "PeriodName", new object[] { Periods.PeriodSize.Month, new DateTime(2026, 2, 3) }, null, CallFlags.None, -1),
                Method("Dorranor.Tests.ParallelResultsTests", "Collect", new object[] { null }, null, CallFlags.None, 0) }));
            Assert.Equal("M02-2026", Next());

            // ConstructorIndex puts the chained value into the StringBuilder constructor's
            // argument instead, so ToString hands "Y2026" on to Collect.
            Call.Run(new CallSet(new[] {
                Method("Dorranor.Periods", "PeriodName", new object[] { Periods.PeriodSize.Year, new DateTime(2026, 2, 3) }, null, CallFlags.None, -1),
                Method("System.Text.StringBuilder", "ToString", null, new object[] { null }, CallFlags.ConstructorIndex, 0),
                Method("Dorranor.Tests.ParallelResultsTests", "Collect", new object[] { null }, null, CallFlags.None, 0) }));
            Assert.Equal("Y2026", Next());
        }

        [Fact]
        public void RunOfAQueuedMethodLandsOnItsQueue()
        {
            // Creates the queue in the configured namespace if it is missing, writable by
            // Everyone.
            if (!MessageQueues.Exists(Config.Get("Dorranor.QueueNamespace"), "runqueue"))
            {
                MessageQueues.Create(Config.Get("Dorranor.QueueNamespace"), "runqueue", "Everyone");
            }
            CallMethod method = Method("Dorranor.Periods", "PeriodName", new object[] { Periods.PeriodSize.Day, DateTime.Today }, null, CallFlags.None, -1);
            // A host:queue address makes Run send the call to that queue instead of running it
            // here.
            method.SetAddress("localhost:runqueue");
            Call.Run(new CallSet(method));

            CallSet received = MessageQueues.ReceivePath(MessageQueues.Path("localhost", "runqueue"));
            Assert.Equal("PeriodName", received.CurrentMethod.Method);
            // There is no result, because the method was queued rather than run.
            Assert.Null(received.CurrentMethod.Result);
        }
    }
}
