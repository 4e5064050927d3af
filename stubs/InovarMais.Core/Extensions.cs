/*
 * Stand-in for the maker's core library: the string, collection and DataTable extension methods
 * that the library calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace InovarMais.Core.Extensions
{
    public static class StringExtensions
    {
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}

namespace InovarMais.Core.Extensions.Collections
{
    public static class CollectionExtensions
    {
        public static string ToCsv<T>(this IEnumerable<T> values)
        {
            return string.Join(",", values);
        }

        public static TValue Try<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            TValue value;
            return dictionary != null && key != null && dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}

namespace InovarMais.Core.Extensions.Data
{
    public static class DataRows
    {
        /// <summary>The column's value converted to T, or defaultValue when the column is missing, null or not convertible.</summary>
        public static T Try<T>(this DataRow row, string column, T defaultValue)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value)
            {
                return defaultValue;
            }
            try
            {
                return (T)Convert.ChangeType(row[column], typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return defaultValue;
            }
        }

        public static string Try(this DataRow row, string column)
        {
            return Try(row, column, "");
        }
    }

    public static class DataTables
    {
        public static List<string> ColumnNames(this DataTable table)
        {
            return table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
        }

        public static IEnumerable<T> Distinct<T>(this DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>()
                .Where(r => r[column] != DBNull.Value)
                .Select(r => r.Try(column, default(T)))
                .Distinct()
                .ToList();
        }

        public static IEnumerable<int> Distinct(this DataTable table, string column)
        {
            return table.Distinct<int>(column);
        }

        public static T FirstCell<T>(this DataTable table, T defaultValue)
        {
            return table.Rows.Count == 0 || table.Columns.Count == 0
                ? defaultValue
                : table.Rows[0].Try(table.Columns[0].ColumnName, defaultValue);
        }

        public static Dictionary<int, string> ToDictionary(this DataTable table, string keyColumn, string valueColumn)
        {
            var result = new Dictionary<int, string>();
            foreach (DataRow row in table.Rows)
            {
                result[row.Try(keyColumn, 0)] = row.Try(valueColumn);
            }
            return result;
        }
    }
}
