/*
 * Reads appSettings values and derives the program-data folder and the table of registered
 * applications from them. A missing setting gives a Dorranor folder under common application data;
 * a present one is combined with the base directory, and Path.Combine keeps it unchanged when it
 * is absolute.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;

using Dorranor.Data;

namespace Dorranor
{
	public class Config
	{
		public static string Get(string name)
		{
			return ConfigurationManager.AppSettings[name];
		}

		public static string ProgramData
		{
			get
			{
				string setting = Get("Dorranor.ProgramData");

				if (setting == null)
				{
					return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dorranor");
				}

				return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, setting);
			}
		}

		public static string RemotingAddress(string service)
		{
			return Get("Dorranor.RemotingAddress") + "/" + service;
		}

		public static string ApplicationDirectory(string name)
		{
			return ApplicationDirectory(name, false);
		}

		public static string ApplicationDirectory(string name, bool dontThrow)
		{
			// Find matches the primary key Name, marked with * in the type line; the default table
			// has no rows, so without Applications.txt every lookup fails.
			DataRow row = Applications().Tables[0].Rows.Find(name);

			if (row == null)
			{
				if (dontThrow)
				{
					return null;
				}

				throw new ApplicationException("Config; ApplicationDirectory, Application not found:\t" + name);
			}

			return (string)row["Directory"];
		}

		public static DataSet Applications()
		{
			string path = Path.Combine(ProgramData, "Applications.txt");

			if (File.Exists(path))
			{
				return ADO.WireDataSet(TextTable.ReadFile(path));
			}

			return ADO.WireDataSet(TextTable.ReadText("Applications", new string[] { "Name\tApplicationType\tDirectory", "String*\tString\tString" }));
		}
	}
}
