/*
 * Replaces each control character and each of " < > | : * ? \ / with an underscore and keeps the
 * length, so "a:b?" becomes "a_b_".
 */
using System;
using System.Text;

namespace Dorranor.Io
{
    public class Paths
    {
        private const string NotAllowed = "\"<>|:*?\\/";

        public static string LegalFileName(string name)
        {
            StringBuilder legal = new StringBuilder(name);

            for (int index = 0; index < legal.Length; index++)
            {
                if (legal[index] < ' ' || NotAllowed.IndexOf(legal[index]) != -1)
                {
                    legal[index] = '_';
                }
            }

            return legal.ToString();
        }
    }
}
