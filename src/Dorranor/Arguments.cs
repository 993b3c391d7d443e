/*
 * Gives the last of a key's values, so a repeated option's final value wins; a missing key or an
 * empty list gives null.
 */
using System;
using System.Collections.Generic;

namespace Dorranor
{
	public class Arguments
	{
		public static string LastValue(Dictionary<string, List<string>> arguments, string key)
		{
			List<string> values;

			if (!arguments.TryGetValue(key, out values) || values.Count == 0)
			{
				return null;
			}

			return values[values.Count - 1];
		}
	}
}
