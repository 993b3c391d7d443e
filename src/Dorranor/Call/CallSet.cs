/*
 * Holds an ordered sequence of CallMethod entries plus a cursor (CallIndex) and a Hop counter that
 * start at zero. CurrentMethod reads the entry at the cursor and LastMethod reads the final entry.
 * Reset returns the set to its starting state so it can be run again. Write2 dumps the whole set
 * as commented text, one CallText block per method.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Dorranor
{
    [Serializable]
    public class CallSet
    {
        public CallMethod[] Calls;
        public int CallIndex;
        public int Hop;

        public string Trace;

        public string Schedule;

        public CallSet()
        {

        }

        /// <summary>
        /// A lone empty key with a single word passes through; with two words it throws, and with
        /// three or more it also returns without building calls here.
        /// </summary>
        public CallSet(Dictionary<string, List<string>> arguments)
        {
            //
            // If there is only "" key is call text.
            //
            if (arguments.Keys.Count == 1 && arguments.ContainsKey(""))
            {
                List<string> args = arguments[""];

                // If a single item then its just passcode
                if (args.Count != 1)
                {
                    // Else must have at least A T M
                    if (args.Count < 3)
                    {
                        throw new ApplicationException("Must at least supply A T M.");
                    }
                }
                return;
            }

            // Any other argument mix becomes a single CallMethod.
            Construct(new CallMethod(arguments));

        }

        public CallSet(CallMethod call)
        {
            Construct(call);
        }

        public CallSet(CallMethod[] calls)
        {
            Construct(calls);
        }

        public void Construct(CallMethod call)
        {
            Construct(new CallMethod[] { call });
        }

        /// <summary>
        /// Calls is assigned before the emptiness check, so an empty array is stored and then
        /// rejected; a null array throws on Length.
        /// </summary>
        public void Construct(CallMethod[] calls)
        {
            Calls = calls;
            CallIndex = 0;
            Hop = 0;

            if (calls.Length == 0)
            {
                throw new ApplicationException("CallsInfo; No calls");
            }
        }

        /// <summary>
        /// Clears per-call PickUpQueue and Result as well as the cursor, hop and trace, but keeps
        /// the calls themselves.
        /// </summary>
        public void Reset()
        {
            CallIndex = 0;
            Hop = 0;
            Trace = null;

            foreach (CallMethod callMethod in Calls)
            {
                callMethod.PickUpQueue = null;
                callMethod.Result = null;
            }
        }

        /// <summary>
        /// Header lines start with "#" so CallText.Read skips them, and each method block, which
        /// already ends in a newline, is followed by a blank line that ends a body read.
        /// </summary>
        public string Write2()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            builder.AppendLine("#\tDorranor CallSet Text");

            builder.AppendLine("#\tCallIndex\t" + CallIndex.ToString());
            builder.AppendLine("#\tHop\t" + Hop.ToString());
            builder.AppendLine("#\tCalls Length\t" + Calls.Length.ToString());

            for (int index = 0; index < Calls.Length; index++)
            {
                CallMethod callMethod = Calls[index];

                builder.AppendLine("#\tMethod:\t" + index.ToString());

                builder.AppendLine(CallText.Write2(callMethod, callMethod.Parameters, callMethod.ConstructorArguments));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Throws IndexOutOfRangeException once CallIndex moves past the last call.
        /// </summary>
        public CallMethod CurrentMethod
        {
            get
            {
                return Calls[CallIndex];
            }
        }

        public CallMethod LastMethod
        {
            get
            {
                return Calls[Calls.Length - 1];
            }
        }
    }
}
