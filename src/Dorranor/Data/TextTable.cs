/*
 * Converts between DataTables and tab-separated text. ReadText resolves each column type as
 * System.<name> and decodes the rows with SimpleEncoding. Write emits the same layout, so a
 * written file reads back. ReadFile names the table after the file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace Dorranor.Data
{
    /// <summary>
    /// Tab separated table text: column names, type names (a * marks a primary key column), then one row a line.
    /// </summary>
    public class TextTable
    {
        public static DataTable ReadText(string[] lines)
        {
            return ReadText(null, lines);
        }

        public static DataTable ReadText(string tableName, string[] lines)
        {
            DataTable table = new DataTable(tableName);

            // The header lines drop empty fields, but data rows keep them (removeEmpty false), so
            // a blank field still holds its column's position.
            string[] names = Text.Split(lines[0], '\t', true);
            string[] typeNames = Text.Split(lines[1], '\t', true);

            if (names.Length != typeNames.Length)
            {
                throw new ApplicationException("TextTable; ReadText, Names and types differ in count:\t" + lines[0] + "\t" + lines[1]);
            }

            List<DataColumn> keys = new List<DataColumn>();

            for (int index = 0; index < names.Length; index++)
            {
                string typeName = typeNames[index].TrimEnd('*');

                // "String*" trims to "String" and resolves to System.String; an unknown name such
                // as "Strng" throws.
                DataColumn column = table.Columns.Add(names[index], Type.GetType("System." + typeName, true));

                if (typeNames[index].EndsWith("*"))
                {
                    keys.Add(column);
                }
            }

            // With no * columns the key is empty, and Rows.Find, which Config and Credentials
            // call, throws.
            table.PrimaryKey = keys.ToArray();

            for (int line = 2; line < lines.Length; line++)
            {
                if (lines[line].Length == 0)
                {
                    continue;
                }

                string[] fields = Text.Split(lines[line], '\t', false);
                object[] values = new object[table.Columns.Count];

                for (int index = 0; index < values.Length; index++)
                {
                    // Empty fields and missing trailing fields become DBNull; fields beyond the
                    // last column are ignored.
                    if (index >= fields.Length || fields[index].Length == 0)
                    {
                        values[index] = DBNull.Value;
                    }
                    else
                    {
                        values[index] = SimpleEncoding.Decode(fields[index], table.Columns[index].DataType.Name);
                    }
                }

                // Rows.Add enforces the primary key, so a line with a duplicate key throws.
                table.Rows.Add(values);
            }

            return table;
        }

        public static DataTable ReadFile(string path)
        {
            return ReadText(Path.GetFileNameWithoutExtension(path), File.ReadAllLines(path));
        }

        public static void Write(string path, DataTable table, Encoding encoding)
        {
            StringBuilder text = new StringBuilder();
            List<string> names = new List<string>();
            List<string> typeNames = new List<string>();

            foreach (DataColumn column in table.Columns)
            {
                names.Add(column.ColumnName);
                typeNames.Add(column.DataType.Name + (Array.IndexOf(table.PrimaryKey, column) != -1 ? "*" : ""));
            }

            text.AppendLine(string.Join("\t", names));
            text.AppendLine(string.Join("\t", typeNames));

            foreach (DataRow row in table.Rows)
            {
                List<string> fields = new List<string>();

                foreach (DataColumn column in table.Columns)
                {
                    // Nulls are written as empty fields, and an empty string also reads back as
                    // DBNull.
                    fields.Add(row.IsNull(column) ? "" : SimpleEncoding.Encode(row[column], column.DataType.Name));
                }

                text.AppendLine(string.Join("\t", fields));
            }

            File.WriteAllText(path, text.ToString(), encoding);
        }
    }
}
