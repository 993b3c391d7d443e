/*
 * Converts objects to DataContractSerializer XML text and back, and to and from files. Write uses
 * the value's runtime type, so a null value throws, and a reader must pass that same type.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace Dorranor
{
	public class Serialization
	{
		public static string Write(object value)
		{
			StringBuilder text = new StringBuilder();

			using (XmlWriter writer = XmlWriter.Create(text))
			{
				new DataContractSerializer(value.GetType()).WriteObject(writer, value);
			}

			return text.ToString();
		}

		public static object Read(string text, Type type)
		{
			using (XmlReader reader = XmlReader.Create(new StringReader(text)))
			{
				return new DataContractSerializer(type).ReadObject(reader);
			}
		}

		public static void WriteFile(object value, string path)
		{
			File.WriteAllText(path, Write(value));
		}

		public static object ReadFile(string path, Type type)
		{
			return Read(File.ReadAllText(path), type);
		}
	}
}
