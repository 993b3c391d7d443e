/*
 * Process-wide, thread-safe cache whose items never expire; Get gives null for a missing key, and
 * Set replaces any earlier value.
 */
using System;
using System.Collections.Concurrent;

namespace Dorranor
{
	public class Caching
	{
		private static ConcurrentDictionary<string, object> Items = new ConcurrentDictionary<string, object>();

		public static object Get(string key)
		{
			object value;
			Items.TryGetValue(key, out value);
			return value;
		}

		public static void Set(string key, object value)
		{
			Items[key] = value;
		}
	}
}
