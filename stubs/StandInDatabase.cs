/*
 * Stand-in databases for the example and the tests: creates, in a folder, the SQLite files that
 * take the place of the suite's SQL Server databases, with the tables of schema.sql, and points
 * every BdItem's connection string at its file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Microsoft.Data.Sqlite;

namespace Stubs
{
    public static class StandInDatabase
    {
        /// <summary>Creates the files and returns the connection string set for each BdItem.</summary>
        public static Dictionary<BdItem, string> Create(string folder)
        {
            Directory.CreateDirectory(folder);
            var sections = Regex.Split(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")),
                @"^-- database:", RegexOptions.Multiline);
            var groups = new List<KeyValuePair<BdItem[], string>>();
            foreach (var section in sections.Skip(1))
            {
                var header = section.Substring(0, section.IndexOf('\n'));
                var tables = section.Substring(header.Length);
                foreach (var names in header.Split('|'))
                {
                    var items = names.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(n => (BdItem)Enum.Parse(typeof(BdItem), n)).ToArray();
                    groups.Add(new KeyValuePair<BdItem[], string>(items, tables));
                }
            }
            var result = new Dictionary<BdItem, string>();
            foreach (var group in groups)
            {
                var file = Path.Combine(folder, SQL.GetBdName(group.Key[0]) + ".db");
                File.Delete(file);
                var cnnString = new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString();
                using (var cnn = new SqliteConnection(cnnString))
                using (var cmd = cnn.CreateCommand())
                {
                    cnn.Open();
                    cmd.CommandText = sections[0] + group.Value;
                    cmd.ExecuteNonQuery();
                }
                foreach (var item in group.Key)
                {
                    SQL.SetConnectionString(item, cnnString);
                    result[item] = cnnString;
                }
            }
            return result;
        }

        /// <summary>Adds one row to a stand-in table, the values passed as parameters in column order.</summary>
        public static void Insert(BdItem bd, string table, params object[] values)
        {
            var names = values.Select((v, i) => "@p" + i).ToArray();
            SQL.X(bd, "insert into " + table + " values (" + string.Join(", ", names) + ")",
                values.Select((v, i) => SQL.Parameter(names[i], v)).ToArray());
        }
    }
}
