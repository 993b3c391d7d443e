/*
 * Describes one remote method call as plain serializable data: where to send it (host and queue),
 * which assembly, type and method to invoke, and its parameters and constructor arguments. Both
 * are held as arrays of encoded string entries. Typed constructors encode object values through
 * Parameters.EncodeParameters in Construct. The dictionary constructor builds the same fields from
 * named command-line style arguments, or hands a shorthand word list to CallText.Read. Result and
 * PickUpQueue start out null and are cleared again by CallSet.Reset.
 */
using System;
using System.Collections.Generic;

namespace Dorranor
{
    [Serializable]
    public class CallMethod
    {
        /// <summary>
        /// Host and Queue are joined by the Address property and split from one address string by
        /// SetAddress.
        /// </summary>
        public string Host;
        public string Queue;

        public string Assembly;
        public string Type;
        public string Method;

        /// <summary>
        /// Each entry is a string array with the type at [0], the value at [1] and, when
        /// CallText.Read built it, a name at [2]; the whole array is null when no parameter was
        /// given.
        /// </summary>
        public string[][] Parameters;
        public string[][] ConstructorArguments;

        public CallFlags Flags;
        /// <summary>
        /// Set to -1 when no index is supplied, both by the dictionary path and by the shorter
        /// typed constructors.
        /// </summary>
        public int PrevResultParamIndex;

        public string[] Result;
        public string PickUpQueue;

        public string ManagedResultsAddress;
        public string ManagedResultsKey;
        public int ManagedResultsIndex;

        public CallMethod()
        {

        }

        /// <summary>
        /// Every typed constructor forwards to Construct, filling unspecified arguments with null,
        /// CallFlags.None and -1; a null address leaves Host and Queue unset.
        /// </summary>
        public CallMethod(string address, string assembly, string type, string method)
        {
            Construct(address, assembly, type, method, null, null, CallFlags.None, -1);
        }

        public CallMethod(string address, string assembly, string type, string method, object[] parameters)
        {
            Construct(address, assembly, type, method, parameters, null, CallFlags.None, -1);
        }


        public CallMethod(string address, string assembly, string type, string method, object[] parameters, CallFlags flags)
        {
            Construct(address, assembly, type, method, parameters, null, flags, -1);
        }

        public CallMethod(string address, string assembly, string type, string method, object[] parameters, CallFlags flags, int prevResultParamIndex)
        {
            Construct(address, assembly, type, method, parameters, null, flags, prevResultParamIndex);
        }

        public CallMethod(string address, string assembly, string type, string method, object[] parameters, object[] constructorArguments, CallFlags flags, int prevResultParamIndex)
        {
            Construct(address, assembly, type, method, parameters, constructorArguments, flags, prevResultParamIndex);
        }

        /// <summary>
        /// For example Host "h" and Queue "q" give "h:q"; with a null Queue only Host is returned,
        /// which may itself be null.
        /// </summary>
        public string Address
        {
            get
            {
                if (Queue == null)
                {
                    return Host;
                }
                else
                {
                    return Host + ":" + Queue;
                }
            }
        }

        /// <summary>
        /// Arguments under the empty key are shorthand words (assembly, type, method, then
        /// positional parameters) and may not be combined with any named key; otherwise each field
        /// comes from its own named key.
        /// </summary>
        public CallMethod(Dictionary<string, List<string>> arguments)
        {
            if (arguments.ContainsKey(""))
            {
                if (arguments.Keys.Count > 1)
                {
                    throw new ApplicationException("Can not mix shorthand ATM with specified arguments.");
                }
                List<string> args = arguments[""];
                if (args.Count < 3)
                {
                    throw new ApplicationException("Must specify at least A T M.");
                }
                // No reader is passed, so an "@" word in the shorthand makes CallText.Read throw
                // instead of reading a body.
                CallText.Read(this, args.ToArray(), 0, null);
            }
            else
            {
                Host = Arguments.LastValue(arguments, "host");
                Queue = Arguments.LastValue(arguments, "queue");

                Assembly = Arguments.LastValue(arguments, "assembly");
                Type = Arguments.LastValue(arguments, "type");
                Method = Arguments.LastValue(arguments, "method");

                Flags = CallFlag.Parse(Arguments.LastValue(arguments, "flags"));

                PrevResultParamIndex = -1;
                string tempValue = Arguments.LastValue(arguments, "index");
                if (tempValue != null)
                {
                    // A non-numeric "index" value makes int.Parse throw FormatException.
                    PrevResultParamIndex = int.Parse(tempValue);
                }

                Parameters = EncodeParameters("parameters", arguments);
                ConstructorArguments = EncodeParameters("constructor", arguments);
            }
            Result = null;
        }

        /// <summary>
        /// Accepts two forms under a prefix such as "parameters": the bare prefix key lists values
        /// whose position is their index, and keys like "parameters1Int32" name the index in digits
        /// followed by an optional type name. Both are merged by index and turned into a dense
        /// array by CallText.MakeArray.
        /// </summary>
        public string[][] EncodeParameters(string prefix, Dictionary<string, List<string>> arguments)
        {
            Dictionary<int, string[]> dictionary = new Dictionary<int, string[]>();

            if (arguments.ContainsKey(prefix))
            {
                for (int index = 0; index < arguments[prefix].Count; index++)
                {
                    string text = arguments[prefix][index];
                    // The type is guessed from the text, so "5" and "abc" may decode to different
                    // types.
                    System.Type type = SimpleEncoding.Guess(text);
                    object parameter = SimpleEncoding.Decode(text, type.Name);

                    dictionary.Add(index, Dorranor.Parameters.EncodeParameter(parameter, false, false));
                }
            }

            foreach (string key in arguments.Keys)
            {
                // Keys equal to the prefix were handled above; only longer keys carry an explicit
                // index.
                if (key.StartsWith(prefix) && key.Length != prefix.Length)
                {
                    System.Text.StringBuilder builder = new System.Text.StringBuilder();

                    // Several values under one numbered key are joined with tabs into a single
                    // text value.
                    for (int index = 0; index < arguments[key].Count; index++)
                    {
                        if (builder.Length > 0)
                        {
                            builder.Append("\t");
                        }
                        builder.Append(arguments[key][index]);
                    }

                    // Finds where the index digits end; it stays -1 when every character after the
                    // prefix is a digit.
                    int numberStop = -1;

                    for (int index = prefix.Length; index < key.Length; index++)
                    {
                        if (!char.IsDigit(key[index]))
                        {
                            numberStop = index;
                            break;
                        }
                    }

                    string text = builder.ToString();

                    int paramIndex;
                    string type;

                    if (numberStop == -1)
                    {
                        paramIndex = int.Parse(key.Substring(prefix.Length));
                        type = SimpleEncoding.Guess(text).Name;
                    }
                    else
                    {
                        // For key "parameters1Int32", numberStop is 11, so paramIndex is 1 and
                        // type is "Int32"; a key with no digits right after the prefix, such as
                        // "parametersX", leaves an empty string and int.Parse throws.
                        paramIndex = int.Parse(key.Substring(prefix.Length, numberStop - prefix.Length));
                        type = key.Substring(numberStop);
                    }

                    object parameter = SimpleEncoding.Decode(text, type);

                    // Dictionary.Add throws if a numbered key repeats an index already used,
                    // including a position from the bare prefix list.
                    dictionary.Add(paramIndex, Dorranor.Parameters.EncodeParameter(parameter, false, false));
                }
            }

            return CallText.MakeArray(dictionary);
        }

        public void SetAddress(string address)
        {
            // Element 0 becomes Host and element 1 becomes Queue.
            string[] hopParts = Call.SplitAddress(address);
            Host = hopParts[0];
            Queue = hopParts[1];
        }

        private void Construct(string address, string assembly, string type, string method, object[] parameters, object[] constructorArguments, CallFlags flags, int prevResultParamIndex)
        {
            if (address != null)
            {
                SetAddress(address);
            }

            Assembly = assembly;
            Type = type;
            Method = method;

            // The two flags control how Parameters.EncodeParameters encodes both parameters and
            // constructor arguments.
            bool largeParameters = flags.HasFlag(CallFlags.LargeParameters);

            bool storeParameters = flags.HasFlag(CallFlags.StoreParameters);

            Parameters = Dorranor.Parameters.EncodeParameters(parameters, largeParameters, storeParameters);

            ConstructorArguments = Dorranor.Parameters.EncodeParameters(constructorArguments, largeParameters, storeParameters);

            Flags = flags;

            PrevResultParamIndex = prevResultParamIndex;

            Result = null;

        }
    }
}
