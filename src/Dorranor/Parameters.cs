/*
 * Turns objects into [type name, data] string pairs that can travel in call messages, and turns
 * the pairs back into objects. Small values are serialized inline under their assembly-qualified
 * type name. Byte arrays, and values marked large that reach MinUploadLength, go to a temp file
 * instead: the type name then starts with "@" and the data holds the file name, with 7z
 * compression at MinCompressLength or more unless turned off. An object[] is encoded item by item
 * and flagged with a leading "[", which DecodeParameter uses to rebuild the array.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Dorranor
{
	public class Parameters
	{
		/// <summary>
		/// Serialized size in bytes below which a large parameter is sent inline instead of as a
		/// file; byte arrays always become files.
		/// </summary>
		public static long MinUploadLength = 32768; //32K
		/// <summary>
		/// File size in bytes from which a file is compressed to .7z before sending.
		/// </summary>
		public static long MinCompressLength = 1474560; //1.44MB

		static public void TestRecieve(object[] data)
		{
			string log = "";

			foreach (object o in data)
			{
				log += o.GetType().Name;
				log += ", ";
			}
			Log.Report(log);
		}

		public static string[][] EncodeParameters(object[] paramters, bool largeParamter, bool dontCompress)
		{
			if (paramters == null)
			{
				paramters = new object[] { };
			}

			List<string[]> values = new List<string[]>();

			foreach (object item in paramters)
			{
				values.Add(EncodeParameter(item, largeParamter, dontCompress));
			}

			return values.ToArray();
		}

		public static string[] EncodedNull
		{
			// A new array on each get, so callers that change a pair can't alter later nulls.
			get { return new string[] { "null", "" }; }
		}

		public static string[] EncodeParameter(object parameter, bool largeParamter, bool dontCompress)
		{
			// DBNull is encoded like null, so it decodes back as null.
			if (parameter == null || parameter.GetType() == typeof(System.DBNull))
			{
				return EncodedNull;
			}

			Type type = parameter.GetType();

			string arrayIndicator = "";

			// Only an exact object[] matches, so an array such as string[] is serialized as one
			// value without the "[" flag.
			if (type.Name == "Object[]")
			{
				// Replaces the array with its nested pairs, so it is the string[][] that gets
				// serialized or written to file.
				parameter = EncodeParameters((object[])parameter, largeParamter, dontCompress);
				type = parameter.GetType();
				arrayIndicator = "[";
			}

			string[] paramPair = new string[2];

			bool rawData = false;

			if (type == typeof(byte[]))
			{
				rawData = true;
			}

			if (largeParamter || rawData)
			{
				string fileExt = ".txt";

				if (rawData)
				{
					fileExt = ".dat";
				}

				string paramaterPath = WebServices.CreateProgramDataTempFilename(fileExt);
				string compressPath = paramaterPath + ".7z";

				if (rawData)
				{
					File.WriteAllBytes(paramaterPath, (byte[])parameter);
				}
				else
				{
					Serialization.WriteFile(parameter, paramaterPath);
				}

				long length = Dorranor.Io.Files.FileLength(paramaterPath);

				// A large string parameter that serializes to 10000 bytes falls below 32768 and is
				// sent inline; one of 2000000 bytes becomes "name.txt.7z" and its uncompressed
				// file is deleted.
				if (length >= Parameters.MinUploadLength || rawData)
				{
					if (!dontCompress && length >= Parameters.MinCompressLength)
					{
						string warnings = Archive.Create(compressPath, paramaterPath);

						if (warnings != null)
						{
							throw new ApplicationException("EncodeParameter; Create Archive Warnings:\t" + warnings);
						}

						File.Delete(paramaterPath);
					}
					else
					{
						compressPath = paramaterPath;
					}

					// "[" comes before "@" so that DecodeParameter strips the array flag first and
					// DecodeParameterLow then sees the file flag.
					paramPair[0] = arrayIndicator + "@" + type.AssemblyQualifiedName;
					paramPair[1] = Path.GetFileName(compressPath);

					return paramPair;
				}
				else
				{
					File.Delete(paramaterPath);
				}
			}

			paramPair[0] = arrayIndicator + type.AssemblyQualifiedName;
			paramPair[1] = Serialization.Write(parameter);

			return paramPair;
		}

		public static object[] DecodeParameters(string[][] parameterPairs)
		{
			List<object> parameters = new List<object>();

			if (parameterPairs != null && parameterPairs.Length > 0)
			{
				foreach (string[] paramPair in parameterPairs)
				{
					parameters.Add(DecodeParameter(paramPair));
				}
			}

			return parameters.ToArray();
		}

		public static object DecodeParameter(string[] parameterPair)
		{
			// Strips the "[" flag in place, which changes the caller's array, then decodes each
			// nested pair.
			if (parameterPair[0].StartsWith("["))
			{
				parameterPair[0] = parameterPair[0].Substring(1);

				string[][] values = (string[][])DecodeParameterLow(parameterPair);

				return DecodeParameters(values);
			}

			return DecodeParameterLow(parameterPair);
		}

		public static object DecodeParameterLow(string[] parameterPair)
		{
			string typeName = parameterPair[0];
			string data = parameterPair[1];

			if (typeName == "null")
			{
				return null;
			}

			if (typeName.StartsWith("@"))
			{
				typeName = typeName.Substring(1);

				Type type;
				try
				{
					// A type that can't be loaded is logged and its message text is returned in
					// place of the value, not thrown.
					type = Type.GetType(typeName, true, false);
				}
				catch (Exception ex)
				{
					Log.Error("Decode Parameter: " + typeName, ex);
					return ex.Message;
				}

				// The "@" is put back before the name is passed to the temp-file lookup.
				string paramaterPath = WebServices.GetProgramDataTempFile("@" + data);

				if (paramaterPath.EndsWith(".7z"))
				{
					string expectedFile = paramaterPath.Substring(0, paramaterPath.Length - 3);

					// An archive already unpacked earlier is reused, and it is extracted only when
					// its file is missing.
					if (!File.Exists(expectedFile))
					{
						Archive.Extract(paramaterPath, Path.Combine(Config.ProgramData, "Temp"));

						if (!File.Exists(expectedFile))
						{
							throw new ApplicationException("DecodeParameter; Did not extract expected file from archive: " + paramaterPath + ", expected: " + expectedFile);
						}
					}

					paramaterPath = expectedFile;
				}

				if (type == typeof(byte[]))
				{
					return File.ReadAllBytes(paramaterPath);
				}
				else
				{
					return Serialization.ReadFile(paramaterPath, type);
				}
			}

			Type otherType;

			try
			{
				otherType = Type.GetType(typeName, true, false);
			}
			catch (Exception ex)
			{
				Log.Error("Decode Parameter: " + typeName, ex);
				return ex.Message;
			}

			return Serialization.Read(data, otherType);
		}

		/// <summary>
		/// A string[][] is not object[], so EncodeParameter adds no flag; the "[" added here makes
		/// decoding return an object[] with one decoded result per worker.
		/// </summary>
		public static string[] EncodeResultsArray(string[][] resultsArray, bool largeParamter, bool dontCompress)
		{
			string[] paramPair = EncodeParameter(resultsArray, largeParamter, dontCompress);

			paramPair[0] = "[" + paramPair[0];

			return paramPair;
		}

		public static string ShortText(string[][] paramters)
		{
			if (paramters == null)
			{
				return "";
			}

			List<object> list = new List<object>();

			foreach (string[] parameterPair in paramters)
			{
				// File-backed values show as "@" plus the file name, so listing a queue never
				// loads or extracts them.
				if (parameterPair[0].StartsWith("@"))
				{
					list.Add("@" + Path.GetFileName(parameterPair[1]));
				}
				else
				{
					list.Add(DecodeParameter(parameterPair));
				}
			}

			return ShortText(list.ToArray());
		}

		public static string ShortText(object[] items)
		{
			if (items == null)
			{
				return "";
			}

			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			foreach (object item in items)
			{
				if (sb.Length > 0)
				{
					sb.Append(", ");
				}

				if (item == null)
				{
					sb.Append("null");
				}
				else
				{
					Type type = item.GetType();
					string text = "";

					// Simple types show their encoded value and others only their type name, each
					// cut to 32 characters.
					if (SimpleEncoding.IsSimple(type))
					{
						text = SimpleEncoding.Encode(item, type.Name);
					}
					else
					{
						text = type.Name;
					}

					if (text.Length > 32)
					{
						text = text.Substring(0, 32);
					}

					sb.Append(text);
				}
			}

			return sb.ToString();
		}
	}
}
