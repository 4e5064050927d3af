/*
 * Stand-in for the maker's core data access class. The suite's databases are Microsoft SQL Server
 * databases; here each BdItem is an SQLite file (Microsoft.Data.Sqlite connection string), and the
 * T-SQL that the library writes is translated to SQLite: "name.dbo.Table" reads the table from the
 * BdItem whose GetBdName is "name" (attached for that query), "dbo." is dropped, isnull, getdate,
 * datediff(day, ..), convert(varchar|datetime[, 105], ..), string "+" next to a literal and
 * "if [not] exists (..) statement" with information_schema.tables are rewritten. Nothing else of T-SQL is supported.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using InovarMais.Core.Shared;
using Microsoft.Data.Sqlite;

namespace InovarMais.Core
{
    public static class SQL
    {
        static readonly ConcurrentDictionary<BdItem, string> ConnectionStrings = new ConcurrentDictionary<BdItem, string>();

        public static readonly SqlParameter[] EmptyParam = new SqlParameter[0];

        public static void SetConnectionString(BdItem bd, string connectionString)
        {
            ConnectionStrings[bd] = connectionString;
        }

        /// <summary>The name a query uses for the database in "name.dbo.Table".</summary>
        public static string GetBdName(BdItem bd)
        {
            return bd.ToString();
        }

        public static SqlParameter Parameter(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        public static bool CanConnectTo(BdItem bd)
        {
            try
            {
                using (var cnn = Open(bd, ""))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static DataTable Q(BdItem bd, string sql, params SqlParameter[] parameters)
        {
            using (var cnn = Open(bd, sql))
            {
                var translated = Runnable(cnn, sql, parameters);
                var table = new DataTable();
                if (translated != null)
                {
                    using (var cmd = Command(cnn, translated, parameters))
                    using (var reader = cmd.ExecuteReader())
                    {
                        Fill(table, reader);
                    }
                }
                return table;
            }
        }

        public static DataTable Q(BdItem bd, string sql, SqlParameter parameter, params SqlParameter[] more)
        {
            return Q(bd, sql, new[] { parameter }.Concat(more).ToArray());
        }

        public static int X(BdItem bd, string sql, params SqlParameter[] parameters)
        {
            using (var cnn = Open(bd, sql))
            {
                var translated = Runnable(cnn, sql, parameters);
                if (translated == null)
                {
                    return 0;
                }
                using (var cmd = Command(cnn, translated, parameters))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        static SqliteConnection Open(BdItem bd, string sql)
        {
            string cnnString;
            if (!ConnectionStrings.TryGetValue(bd, out cnnString))
            {
                throw new InvalidOperationException("No connection string for " + bd);
            }
            var cnn = new SqliteConnection(cnnString);
            cnn.Open();
            foreach (BdItem other in Enum.GetValues(typeof(BdItem)))
            {
                string otherCnn;
                // A three-part name is resolved only for a BdItem that has a connection string.
                // Any other name stays in the text and SQLite fails on it, whereas SQL Server
                // resolves any database name on the same server.
                if (!Regex.IsMatch(sql, @"\b" + GetBdName(other) + @"\.dbo\.", RegexOptions.IgnoreCase)
                    || !ConnectionStrings.TryGetValue(other, out otherCnn))
                {
                    continue;
                }
                using (var cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "attach database $file as " + GetBdName(other);
                    cmd.Parameters.AddWithValue("$file", new SqliteConnectionStringBuilder(otherCnn).DataSource);
                    cmd.ExecuteNonQuery();
                }
            }
            return cnn;
        }

        static SqliteCommand Command(SqliteConnection cnn, string sql, SqlParameter[] parameters)
        {
            var cmd = cnn.CreateCommand();
            cmd.CommandText = sql;
            foreach (var p in parameters ?? EmptyParam)
            {
                var name = p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName;
                if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    cmd.Parameters.AddWithValue(name, p.Value ?? DBNull.Value);
                }
            }
            return cmd;
        }

        /// <summary>
        /// The translated statement, or null when it starts with "if [not] exists (select ..)" and
        /// that condition does not hold.
        /// </summary>
        static string Runnable(SqliteConnection cnn, string sql, SqlParameter[] parameters)
        {
            var translated = Translate(sql);
            var m = Regex.Match(translated, @"^\s*if\s+(not\s+)?exists\s*\(", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                return translated;
            }
            var close = Closing(translated, m.Length - 1);
            using (var cmd = Command(cnn, translated.Substring(m.Length, close - m.Length), parameters))
            using (var reader = cmd.ExecuteReader())
            {
                // Only one if [not] exists at the very start is handled, and everything after its
                // closing parenthesis runs as the statement. T-SQL begin..end blocks and else
                // branches get no special handling here.
                return reader.Read() != m.Groups[1].Success ? translated.Substring(close + 1) : null;
            }
        }

        static void Fill(DataTable table, SqliteDataReader reader)
        {
            var rows = new List<object[]>();
            var types = new Type[reader.FieldCount];
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                reader.GetValues(values);
                for (int i = 0; i < values.Length; i++)
                {
                    // Column types come from the values read, unlike SqlDataReader, which takes
                    // them from the result schema. Integers in int range become int, a column that
                    // mixes value types becomes string, and a column holding only nulls is typed
                    // string.
                    if (values[i] is long l && l >= int.MinValue && l <= int.MaxValue)
                    {
                        values[i] = (int)l;
                    }
                    if (values[i] != DBNull.Value && types[i] != typeof(string))
                    {
                        types[i] = types[i] == null || types[i] == values[i].GetType() ? values[i].GetType() : typeof(string);
                    }
                }
                rows.Add(values);
            }
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var name = reader.GetName(i);
                var unique = name;
                for (int n = 1; table.Columns.Contains(unique); n++)
                {
                    unique = name + n;
                }
                table.Columns.Add(unique, types[i] ?? typeof(string));
            }
            foreach (var values in rows)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] != DBNull.Value && values[i].GetType() != table.Columns[i].DataType)
                    {
                        values[i] = Convert.ToString(values[i], System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                table.Rows.Add(values);
            }
        }

        /// <summary>Rewrites the T-SQL constructs the library's queries use into SQLite.</summary>
        internal static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\bdbo\.", "", RegexOptions.IgnoreCase);
            sql = UnionMembers(sql);
            sql = Regex.Replace(sql, @"\binformation_schema\.tables\b", "(select name as table_name from sqlite_master where type = 'table')", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bgetdate\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')", RegexOptions.IgnoreCase);
            sql = Calls(sql, "convert", args =>
            {
                var type = args[0].Trim().ToLowerInvariant();
                if (type.StartsWith("datetime") || type == "date")
                {
                    var v = args[1];
                    // Only style 105 (dd-mm-yyyy) is honoured, and it gives yyyy-mm-dd text rather
                    // than a datetime. Other styles give datetime(v), and a style passed to a
                    // varchar conversion is dropped.
                    return args.Count > 2 && args[2].Trim() == "105"
                        ? "(substr(" + v + ", 7, 4) || '-' || substr(" + v + ", 4, 2) || '-' || substr(" + v + ", 1, 2))"
                        : "datetime(" + v + ")";
                }
                return "cast(" + args[1] + " as " + (type.StartsWith("int") ? "integer" : "text") + ")";
            });
            // The datepart argument is ignored, so every datediff counts days, whatever unit SQL
            // Server would use.
            sql = Calls(sql, "datediff", args =>
                "(julianday(date(" + args[2] + ")) - julianday(date(" + args[1] + ")))");
            // Only a + beside a string literal or before cast( becomes ||. Two columns joined by +
            // stay a numeric addition in SQLite, where SQL Server would concatenate the strings.
            sql = Regex.Replace(sql, @"('(?:[^']|'')*')\s*\+", "$1 ||");
            sql = Regex.Replace(sql, @"\+(\s*'(?:[^']|'')*'|\s*cast\()", "||$1");
            return sql;
        }

        /// <summary>"(select ..) union (select ..)": SQLite takes the members of a union without parentheses.</summary>
        static string UnionMembers(string sql)
        {
            if (!Regex.IsMatch(sql, @"^\s*\(\s*select\b", RegexOptions.IgnoreCase))
            {
                return sql;
            }
            var open = sql.IndexOf('(');
            var close = Closing(sql, open);
            var union = Regex.Match(sql.Substring(close + 1), @"^\s*union(\s+all)?\s*\(", RegexOptions.IgnoreCase);
            if (!union.Success)
            {
                return sql;
            }
            var open2 = close + union.Length;
            var close2 = Closing(sql, open2);
            return sql.Substring(open + 1, close - open - 1) + sql.Substring(close + 1, open2 - close - 1) + " "
                + sql.Substring(open2 + 1, close2 - open2 - 1) + sql.Substring(close2 + 1);
        }

        static string Calls(string sql, string function, Func<List<string>, string> rewrite)
        {
            var result = new StringBuilder();
            var pattern = new Regex(@"\b" + function + @"\s*\(", RegexOptions.IgnoreCase);
            var m = pattern.Match(sql);
            int from = 0;
            while (m.Success)
            {
                var close = Closing(sql, m.Index + m.Length - 1);
                var args = new List<string>();
                int depth = 0, start = m.Index + m.Length;
                bool quoted = false;
                for (int i = start; i <= close; i++)
                {
                    var c = sql[i];
                    quoted ^= c == '\'';
                    depth += quoted ? 0 : c == '(' ? 1 : c == ')' ? -1 : 0;
                    if ((c == ',' && depth == 0 && !quoted) || i == close)
                    {
                        args.Add(Calls(sql.Substring(start, i - start), function, rewrite));
                        start = i + 1;
                    }
                }
                result.Append(sql, from, m.Index - from).Append(rewrite(args));
                from = close + 1;
                m = pattern.Match(sql, from);
            }
            return result.Append(sql, from, sql.Length - from).ToString();
        }

        /// <summary>Index of the parenthesis that closes the one at <paramref name="open"/>, skipping string literals.</summary>
        static int Closing(string sql, int open)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = open; i < sql.Length; i++)
            {
                var c = sql[i];
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '(')
                {
                    depth++;
                }
                else if (!quoted && c == ')' && --depth == 0)
                {
                    return i;
                }
            }
            throw new ArgumentException("Unbalanced parentheses in: " + sql);
        }
    }
}
