/*
 * Runs named methods by reflection and chains the calls of a CallSet. RunHere invokes the current
 * method, writes its encoded result into the next call's chosen slot, advances CallIndex and Hop,
 * and goes back through Run, so each step of a set may go to a different queue. After the last
 * call, a result that has a ManagedResultsKey is reported to ParallelResults.Result. Invoke
 * refuses any host other than this machine.
 */
using System;
using System.Threading;

namespace Dorranor
{
    public class Call
    {
        /// <summary>
        /// "host:queue" into { host, queue }; queue is null when absent.
        /// </summary>
        public static string[] SplitAddress(string address)
        {
            int colon = address.IndexOf(':');

            if (colon == -1)
            {
                return new string[] { address, null };
            }

            // For "srv:jobs" the colon is at index 3, giving { "srv", "jobs" }; only the first
            // colon splits, so "a:b:c" gives { "a", "b:c" }.
            return new string[] { address.Substring(0, colon), address.Substring(colon + 1) };
        }

        public static object Now(string host, string assembly, string type, string method, object[] parameters)
        {
            return Now(host, assembly, type, method, parameters, CallFlags.None);
        }

        public static object Now(string host, string assembly, string type, string method, object[] parameters, CallFlags flags)
        {
            CallMethod callMethod = new CallMethod(host, assembly, type, method, parameters, flags);

            return Parameters.DecodeParameter(Invoke(callMethod));
        }

        /// <summary>
        /// Puts the set on the queue of its current method, or runs it in this process on a thread-pool thread; does not wait.
        /// </summary>
        public static void Run(CallSet set)
        {
            CallMethod method = set.CurrentMethod;

            if (method.Queue != null && !method.Flags.HasFlag(CallFlags.InProcess))
            {
                MessageQueues.Send(set, method.Host, method.Queue);
                return;
            }

            ThreadPool.QueueUserWorkItem(state => RunHere(set));
        }

        private static void RunHere(CallSet set)
        {
            CallMethod method = set.CurrentMethod;

            try
            {
                Invoke(method);

                if (set.CallIndex < set.Calls.Length - 1)
                {
                    CallMethod next = set.Calls[set.CallIndex + 1];

                    // -1 means the next call takes nothing from this one; otherwise the encoded
                    // result overwrites whatever value that slot held.
                    if (next.PrevResultParamIndex != -1)
                    {
                        if (next.Flags.HasFlag(CallFlags.ConstructorIndex))
                        {
                            next.ConstructorArguments[next.PrevResultParamIndex] = method.Result;
                        }
                        else
                        {
                            next.Parameters[next.PrevResultParamIndex] = method.Result;
                        }
                    }

                    set.CallIndex++;
                    set.Hop++;

                    Run(set);
                }
                else if (method.ManagedResultsKey != null)
                {
                    // Only the host part of the address is used, and a null address reports to
                    // ParallelResults here.
                    string host = method.ManagedResultsAddress == null ? null : SplitAddress(method.ManagedResultsAddress)[0];

                    Now(host, "Dorranor", "Dorranor.ParallelResults", "Result", new object[] { method.Result, method.ManagedResultsKey, method.ManagedResultsIndex });
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so a failing step ends its set and
                // sends no result.
                Log.Error("Call; Run, " + method.Type + "." + method.Method, ex);
            }
        }

        private static string[] Invoke(CallMethod callMethod)
        {
            string host = callMethod.Host;

            // null, ".", "localhost" and this machine's name, compared ignoring case, all count as
            // local.
            if (host != null && host != "." && !host.Equals("localhost", StringComparison.OrdinalIgnoreCase) && !host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ApplicationException("Call; Invoke, Host is not this machine:\t" + host);
            }

            object result = Reflections.Invoke(callMethod.Assembly, callMethod.Type, callMethod.Method,
                Parameters.DecodeParameters(callMethod.Parameters), Parameters.DecodeParameters(callMethod.ConstructorArguments));

            // RunHere reads this stored Result to feed the next call.
            callMethod.Result = Parameters.EncodeParameter(result, callMethod.Flags.HasFlag(CallFlags.LargeResult), callMethod.Flags.HasFlag(CallFlags.StoreResult));

            return callMethod.Result;
        }
    }
}
