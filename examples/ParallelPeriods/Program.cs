/*
 * Main builds one single-call set per date and a result call set that names Print, and passes both
 * to ParallelResults.New while the service host is open. Print is named only by assembly, type and
 * method strings, so renaming it or its class breaks the call without any compile error. The
 * static Printed event joins the two threads: Main blocks on it and Print sets it after writing
 * every result.
 */
using System;
using System.ServiceModel;
using System.Threading;

using Dorranor;

namespace ParallelPeriods
{
    /// <summary>
    /// The library's example: hosts ParallelResults, runs a batch of Periods.PeriodName calls in this process,
    /// and the batch's results call prints what they returned.
    /// </summary>
    public class Program
    {
        private static ManualResetEvent Printed = new ManualResetEvent(false);

        public static void Main(string[] args)
        {
            using (ServiceHost host = ParallelResults.Host())
            {
                DateTime[] dates = { new DateTime(2026, 1, 14), new DateTime(2026, 5, 2), new DateTime(2026, 12, 11) };
                CallSet[] calls = new CallSet[dates.Length];

                for (int i = 0; i < dates.Length; i++)
                {
                    calls[i] = new CallSet(new CallMethod(null, "Dorranor", "Dorranor.Periods", "PeriodName", new object[] { Periods.PeriodSize.Week, dates[i] }));
                }

                CallSet resultCall = new CallSet(new CallMethod(null, "ParallelPeriods", "ParallelPeriods.Program", "Print", new object[] { null }, CallFlags.None, 0));

                Console.WriteLine("Batch:\t" + ParallelResults.New("Week names", calls, resultCall));

                // Leaving earlier would dispose the host before the batch has reported its
                // results.
                Printed.WaitOne();
            }
        }

        public static void Print(object[] results)
        {
            foreach (object result in results)
            {
                Console.WriteLine(result);
            }

            Printed.Set();
        }
    }
}
