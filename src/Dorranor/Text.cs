/*
 * Splits text with optional removal of empty words and a word limit, checks that all words occur,
 * and converts between bytes and strings.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Dorranor
{
	public class Text
	{
		public static string[] Split(string text, char separator, bool removeEmpty)
		{
			return Split(text, separator, removeEmpty, false, int.MaxValue);
		}

		/// <summary>
		/// Splits into at most maxCount words: the last word keeps the rest of the text, unless dropRest, when the rest is dropped.
		/// </summary>
		public static string[] Split(string text, char separator, bool removeEmpty, bool dropRest, int maxCount)
		{
			List<string> words = new List<string>();
			string rest = text;

			while (rest != null && words.Count < maxCount)
			{
				if (removeEmpty)
				{
					rest = rest.TrimStart(separator);
					if (rest.Length == 0)
					{
						break;
					}
				}

				int index = rest.IndexOf(separator);

				// With maxCount 2, "a,b,c" gives { "a", "b,c" }, or { "a", "b" } with dropRest.
				// With removeEmpty, ",,a,,b" gives { "a", "b" }; without it, "a," gives { "a", ""
				// }.
				if (index == -1 || (words.Count == maxCount - 1 && !dropRest))
				{
					words.Add(rest);
					rest = null;
				}
				else
				{
					words.Add(rest.Substring(0, index));
					rest = rest.Substring(index + 1);
				}
			}

			return words.ToArray();
		}

		public static bool MatchWords(string text, string[] words)
		{
			// The checks are case-sensitive substring tests, and an empty words array matches any
			// text.
			foreach (string word in words)
			{
				if (!text.Contains(word))
				{
					return false;
				}
			}

			return true;
		}

		public static string GetString(byte[] data, Encoding encoding)
		{
			return encoding.GetString(data);
		}

		public static byte[] GetBytes(string text)
		{
			return Encoding.UTF8.GetBytes(text);
		}
	}
}
