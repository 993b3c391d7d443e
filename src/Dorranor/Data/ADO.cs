/*
 * Wraps the table in a new DataSet; Add throws if another DataSet already owns the table.
 */
using System;
using System.Data;

namespace Dorranor.Data
{
    public class ADO
    {
        public static DataSet WireDataSet(DataTable table)
        {
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(table);
            return dataSet;
        }
    }
}
