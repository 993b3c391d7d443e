using System;

namespace Dorranor
{
    public class CallFlag
    {
        /// <summary>
        /// Reads flags as CallText writes them ("InProcess | LargeResult"), with commas, or as a number.
        /// </summary>
        public static CallFlags Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return CallFlags.None;
            }

            CallFlags flags;

            if (!Enum.TryParse(text.Replace('|', ','), out flags))
            {
                throw new ApplicationException("CallFlag; Parse, Unknown flags:\t" + text);
            }

            return flags;
        }
    }
}
