/*
 * Stand-in for the maker's core library: a named list of applied versions, kept in the Saga
 * database's _VersionedHistory table.
 */
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;

namespace InovarMais.Core.Interfaces.BdItemAndDbObject
{
    public class VersionedHistoryRegistry
    {
        public class History
        {
            public int Version { get; set; }
        }

        readonly string name;

        public VersionedHistoryRegistry(string name)
        {
            this.name = name;
        }

        void CreateTable()
        {
            SQL.X(BdItem.Saga, @"create table if not exists _VersionedHistory (Registry varchar(200), Version int,
                Description text, Author varchar(200), CreatedOn datetime)", SQL.EmptyParam);
        }

        /// <summary>The highest version created under this name, or null when there is none.</summary>
        public History GetLastVersion()
        {
            CreateTable();
            var table = SQL.Q(BdItem.Saga, @"select Version from _VersionedHistory
                where Registry = @name order by Version desc limit 1", SQL.Parameter("name", name));
            if (table.Rows.Count == 0)
            {
                return null;
            }
            return new History { Version = table.FirstCell(0) };
        }

        public void CreateVersion(string description, int version, string author)
        {
            CreateTable();
            SQL.X(BdItem.Saga, "insert into _VersionedHistory values (@name, @version, @description, @author, getdate())",
                SQL.Parameter("name", name), SQL.Parameter("version", version),
                SQL.Parameter("description", description), SQL.Parameter("author", author));
        }
    }
}
