using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace DataGridViewAutoFilter
{
    /// <summary>
    /// Search filters for lists and grids bound through a BindingSource to a DataTable: only the
    /// rows whose text contains the search text (any case) stay shown; empty text shows all rows.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Filters on the list's DisplayMember column, or the table's first column.
        /// </summary>
        public static void FilterRows(this CheckedListBox listBox, string text)
        {
            BindingSource source = listBox.DataSource as BindingSource;
            DataTable table = source == null ? null : source.DataSource as DataTable;
            if (table == null || table.Columns.Count == 0)
                return;

            string column = String.IsNullOrEmpty(listBox.DisplayMember) ? table.Columns[0].ColumnName : listBox.DisplayMember;
            source.Filter = String.IsNullOrEmpty(text) ? null : ContainsExpression(column, text);
        }

        /// <summary>
        /// Filters on every text column of the grid's table.
        /// </summary>
        public static void FilterRows(this DataGridView grid, string text)
        {
            BindingSource source = grid.DataSource as BindingSource;
            DataTable table = source == null ? null : source.DataSource as DataTable;
            if (table == null)
                return;

            if (String.IsNullOrEmpty(text))
            {
                source.Filter = null;
                return;
            }

            List<string> terms = new List<string>();
            foreach (DataColumn column in table.Columns)
            {
                if (column.DataType == typeof(string))
                    terms.Add(ContainsExpression(column.ColumnName, text));
            }
            source.Filter = terms.Count == 0 ? null : String.Join(" OR ", terms.ToArray());
        }

        internal static string ColumnName(string column)
        {
            return "[" + column.Replace("\\", "\\\\").Replace("]", "\\]") + "]";
        }

        internal static string Literal(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }

        private static string ContainsExpression(string column, string text)
        {
            // In a LIKE pattern *, % and the brackets are special; bracketing makes them plain.
            System.Text.StringBuilder pattern = new System.Text.StringBuilder();
            foreach (char c in text)
            {
                if (c == '*' || c == '%' || c == '[' || c == ']')
                    pattern.Append('[').Append(c).Append(']');
                else
                    pattern.Append(c);
            }
            return ColumnName(column) + " LIKE " + Literal("*" + pattern + "*");
        }
    }
}
