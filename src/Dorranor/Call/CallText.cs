/*
 * Converts a CallMethod to and from a tab-separated text form. Write2 emits "Key\tvalue" lines for
 * host, queue, assembly, type, method and flags, then one line per parameter. Read takes assembly,
 * type and method words plus optional positional parameters, and after an "@" word reads the same
 * tab-separated body lines from a reader until a blank line. Both directions use SimpleEncoding
 * for simple values and Parameters for the encoded string entries. MakeArray turns index-keyed
 * entries into the dense arrays stored on CallMethod.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Dorranor
{
    public class CallText
    {
        /// <summary>
        /// Host, Queue and Flags lines are written only when set; assembly, type and method lines
        /// are always written, even when null.
        /// </summary>
        public static string Write2(CallMethod callMethod, string[][] parameters, string[][] constructorArguments)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();

            if (callMethod.Host != null)
            {
                text.Append("Host\t");
                text.AppendLine(callMethod.Host);
            }

            if (callMethod.Queue != null)
            {
                text.Append("Queue\t");
                text.AppendLine(callMethod.Queue);
            }

            text.Append("Assembly\t");
            text.AppendLine(callMethod.Assembly);

            text.Append("Type\t");
            text.AppendLine(callMethod.Type);

            text.Append("Method\t");
            text.AppendLine(callMethod.Method);

            if (callMethod.Flags != CallFlags.None)
            {
                text.Append("Flags\t");
                // A combined flags value such as "A, B" is written as "A | B".
                text.AppendLine(callMethod.Flags.ToString().Replace(",", " |"));
            }

            WriteParameters(text, parameters, "P");

            if (constructorArguments != null)
            {
                WriteParameters(text, constructorArguments, "C");
            }

            return text.ToString();
        }

        /// <summary>
        /// Writes one line per entry as prefix plus two-digit index, name, type and value separated
        /// by tabs, for example "P00\t\tInt32\t5" when the name is null.
        /// </summary>
        private static void WriteParameters(StringBuilder text, string[][] parameters, string prefix)
        {
            if (parameters == null)
            {
                return;
            }

            for (int index = 0; index < parameters.Length; index++)
            {
                string type = parameters[index][0];
                string value = parameters[index][1];
                string name = null;
                if (parameters[index].Length > 2)
                {
                    name = parameters[index][2];

                }

                //
                // Like triple-a simple shorthand
                if (!type.StartsWith("@") && type != "null")
                {
                    // Throws if the stored type name cannot be resolved.
                    Type typeObj = Type.GetType(type, true);
                    if (SimpleEncoding.IsSimple(typeObj))
                    {
                        // Simple types are written by short name, and the value is re-encoded in
                        // SimpleEncoding's text form so Read can decode it back.
                        type = typeObj.Name;

                        if (value != null)
                        {
                            value = SimpleEncoding.Encode(Parameters.DecodeParameter(parameters[index]), typeObj.Name);
                        }
                    }
                    else
                    {
                        if (value != null)
                        {
                            // Values of other types go into a temporary file, and the line records
                            // "@" plus the type and the file name instead of the value.
                            string filename = WebServices.CreateProgramDataTempFilename(".txt");

                            File.WriteAllText(filename, value);

                            type = "@" + type;
                            value = filename;
                        }
                    }
                }

                text.Append(prefix);
                text.Append(index.ToString("00"));
                text.Append("\t");
                text.Append(name);
                text.Append("\t");
                text.Append(type);
                text.Append("\t");
                text.Append(value);

                text.AppendLine();
            }
        }


        /// <summary>
        /// Starting with the single word "@" skips the shorthand words and reads the whole text as
        /// a body.
        /// </summary>
        public static CallMethod Read(string callText)
        {
            CallMethod callMethod = new CallMethod();

            using (StringReader reader = new StringReader(callText))
            {
                Read(callMethod, new string[] { "@" }, 0, reader);
            }

            return callMethod;
        }

        /// <summary>
        /// Words from startIndex give assembly, type and method in that order; later words are
        /// positional parameters with guessed types. An "@" word stops word parsing and switches to
        /// reading body lines, which need a reader.
        /// </summary>
        public static void Read(CallMethod callMethod, string[] words, int startIndex, TextReader reader)
        {
            bool inBody = false;
            var rawParameters = new Dictionary<int, string[]>();
            var rawConstructorArguments = new Dictionary<int, string[]>();

            int paramIndex = 0;

            for (int index = startIndex; index < words.Length; index++)
            {
                string word = words[index];

                if (word == "@")
                {
                    inBody = true;
                    break;
                }

                switch (index - startIndex)
                {
                    case 0:
                        callMethod.Assembly = word;
                        break;
                    case 1:
                        callMethod.Type = word;
                        break;
                    case 2:
                        callMethod.Method = word;
                        break;
                    default:
                        // Positional parameter i sits at word startIndex + 3 + i.
                        if (index - startIndex - 3 != paramIndex)
                        {
                            throw new ApplicationException("bas calc");
                        }

                        Type type = SimpleEncoding.Guess(word);

                        object parameter = SimpleEncoding.Decode(word, type.Name);

                        rawParameters.Add(paramIndex, Dorranor.Parameters.EncodeParameter(parameter, false, false));

                        paramIndex++;

                        break;
                }

            }

            if (inBody)
            {
                if (reader == null)
                {
                    throw new ApplicationException("No body after @ in call text.");
                }

                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    //
                    // 0-9, TAB, # (Comments) or empty
                    //
                    if (line.StartsWith("#"))
                    {
                        continue;
                    }
                    if (line.Length == 0) break;

                    words = Text.Split(line, '\t', false);

                    // Keys are matched case-insensitively, so "Host" and "host" are the same.
                    string mode = words[0].ToLower();
                    switch (mode)
                    {
                        case "host":
                            callMethod.Host = words[1];
                            break;
                        case "queue":
                            callMethod.Queue = words[1];
                            break;
                        case "assembly":
                            callMethod.Assembly = words[1];
                            break;
                        case "type":
                            callMethod.Type = words[1];
                            break;
                        case "method":
                            callMethod.Method = words[1];
                            break;
                        case "flags":
                            callMethod.Flags = CallFlag.Parse(words[1]);
                            break;
                        default:
                            // Lines whose first field starts with c or p are constructor arguments
                            // or parameters; lines with any other unknown key are ignored.
                            if (mode.StartsWith("c") || mode.StartsWith("p"))
                            {
                                int paramIndex2 = 0;

                                if (mode.Length > 1)
                                {
                                    // The digits after the letter give the index, so "P00" is 0
                                    // and "C12" is 12; a bare "P" means index 0.
                                    paramIndex2 = int.Parse(mode.Substring(1));
                                }

                                string name = words[1];

                                string type = words[2];

                                string[] encodedParameter;

                                if (type.StartsWith("@"))
                                {
                                    // A "@" type is kept as a reference entry without decoding its
                                    // value.
                                    encodedParameter = new string[] { type, words[3] };
                                }
                                else
                                {
                                    object parameter = null;
                                    if (words.Length > 3)
                                    {
                                        StringBuilder value = new StringBuilder();
                                        // Fields after the type are rejoined with tabs because the
                                        // value itself may contain tabs; a line with no value
                                        // field encodes null.
                                        for (int index = 3; index < words.Length; index++)
                                        {
                                            if (value.Length > 0)
                                            {
                                                value.Append("\t");
                                            }
                                            value.Append(words[index]);
                                        }
                                        parameter = Dorranor.SimpleEncoding.Decode(value.ToString(), type);
                                    }

                                    encodedParameter = Parameters.EncodeParameter(parameter, false, false);
                                }

                                // The entry is rebuilt with the name at [2], which WriteParameters
                                // writes back out.
                                encodedParameter = new string[] { encodedParameter[0], encodedParameter[1], name };

                                if (mode.StartsWith("c"))
                                {
                                    rawConstructorArguments.Add(paramIndex2, encodedParameter);
                                }
                                else
                                {
                                    // A body line reusing an index already taken, including one
                                    // from a positional word, makes Add throw.
                                    rawParameters.Add(paramIndex2, encodedParameter);
                                }
                            }
                            break;

                    }


                }
            }

            callMethod.Parameters = MakeArray(rawParameters);
            callMethod.ConstructorArguments = MakeArray(rawConstructorArguments);
        }


        /// <summary>
        /// Fills every index from 0 to the highest key, putting Parameters.EncodedNull in gaps; for
        /// example keys 0 and 2 give [entry0, EncodedNull, entry2]. It returns null when there are
        /// no non-negative keys, and negative keys are dropped.
        /// </summary>
        public static string[][] MakeArray(Dictionary<int, string[]> dictionary)
        {
            //
            // Make regular parameters array
            //
            int lastIndex = -1;
            foreach (int paramIndex in dictionary.Keys)
            {
                lastIndex = Math.Max(lastIndex, paramIndex);
            }

            if (lastIndex == -1)
            {
                return null;
            }


            List<string[]> list = new List<string[]>();
            for (int index = 0; index <= lastIndex; index++)
            {
                if (dictionary.ContainsKey(index))
                {
                    list.Add(dictionary[index]);
                }
                else
                {
                    list.Add(Parameters.EncodedNull);
                }
            }

            return list.ToArray();
        }



    }
}
