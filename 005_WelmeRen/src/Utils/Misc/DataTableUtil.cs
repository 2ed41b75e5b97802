using System;
using System.Data;

namespace WelmeRen.Utils.Misc
{
    public static class DataTableUtil
    {
        /// <summary>
        /// Adds a column of the type, unless the table has one of that name; returns the column.
        /// </summary>
        public static DataColumn AddColumn(DataTable table, string columnName, Type type)
        {
            if (table.Columns.Contains(columnName))
            {
                return table.Columns[columnName];
            }
            return table.Columns.Add(columnName, type);
        }
    }
}
