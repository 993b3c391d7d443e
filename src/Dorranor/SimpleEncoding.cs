/*
 * Converts the listed primitive types to and from invariant-culture text, keyed by the CLR short
 * type name that TextTable writes; Guess picks the first type that the text parses as.
 */
using System;
using System.Globalization;

namespace Dorranor
{
	public class SimpleEncoding
	{
		private static Type[] SimpleTypes = new Type[]
		{
			typeof(string), typeof(char), typeof(bool),
			typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong),
			typeof(float), typeof(double), typeof(decimal),
			typeof(DateTime), typeof(TimeSpan), typeof(Guid)
		};

		public static bool IsSimple(Type type)
		{
			return Array.IndexOf(SimpleTypes, type) != -1;
		}

		public static string Encode(object value, string typeName)
		{
			switch (typeName)
			{
				case "DateTime":
					// "o" and "R" are round-trip formats, so a DateTime keeps its Kind and ticks,
					// and floating-point values read back exactly.
					return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
				case "Single":
					return ((float)value).ToString("R", CultureInfo.InvariantCulture);
				case "Double":
					return ((double)value).ToString("R", CultureInfo.InvariantCulture);
				default:
					return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}

		public static object Decode(string text, string typeName)
		{
			switch (typeName)
			{
				// "null" is not a type name; it turns any text into null.
				case "null":
					return null;
				case "String":
					return text;
				case "DateTime":
					return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				case "TimeSpan":
					return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
				case "Guid":
					return new Guid(text);
			}

			// Other names go through Convert.ChangeType, so "Int32" with "42" gives 42; names
			// outside the list throw.
			Type type = Array.Find(SimpleTypes, simpleType => simpleType.Name == typeName);

			if (type == null)
			{
				throw new ApplicationException("SimpleEncoding; Decode, Type not simple:\t" + typeName);
			}

			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		public static Type Guess(string text)
		{
			int intValue;
			long longValue;
			double doubleValue;
			bool boolValue;
			DateTime dateValue;

			// Order matters: "42" is an int, "5000000000" overflows int and becomes a long, "1e3"
			// is a double, "true" is a bool, and anything else falls through to DateTime or
			// string.
			if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
			{
				return typeof(int);
			}
			if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out longValue))
			{
				return typeof(long);
			}
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
			{
				return typeof(double);
			}
			if (bool.TryParse(text, out boolValue))
			{
				return typeof(bool);
			}
			if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dateValue))
			{
				return typeof(DateTime);
			}

			return typeof(string);
		}
	}
}
