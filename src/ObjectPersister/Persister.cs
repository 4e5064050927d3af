/*
 * Stores objects as JSON strings, serialized with ServiceStack.Text, in the Saga table
 * _NewModelPersistence, one row per string key with creation and modification times. Each public
 * method first calls CreateDataStore, which once per process creates the table if it is missing.
 * When the new table is empty, it also copies rows from _ModelPressistence if that table exists.
 * Saving checks whether the key exists and then updates or inserts. Loading returns null when the
 * key is absent or, in the dated overload, when the row was not modified after the given time.
 */
using System.Collections.Generic;
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using ServiceStack.Text;
using Software = InovarMais.Core.Shared.BdItem;

namespace Caracterizacao.ObjectPersister
{
    public class Persister
    {
        static bool DataStoreCreated = false;

        const string OldDataStoreName = "_ModelPressistence";
        const string DataStoreName = "_NewModelPersistence";
        const string PkField = "Pk_NewModelPersistence";

        /// <summary>
        /// The static flag limits this to the first call in each process. The copy runs only while
        /// the new table has no rows, and copied rows get the current time as both dates.
        /// </summary>
        internal static void CreateDataStore()
        {
            if (DataStoreCreated)
            {
                return;
            }

            SQL.X(Software.Saga,
                @"if not exists (select table_name from information_schema.tables where table_name = '{0}')
                create table dbo.{0} (Pk_NewModelPersistence varchar(100) primary key, Model text, CreatedOn datetime, ModifiedOn datetime)"
                .FormatWith(DataStoreName), SQL.EmptyParam);

            /* migrar os dados antigos para a nova tabela */
            if (SQL.Q(Software.Saga, "select count(*) from _NewModelPersistence", SQL.EmptyParam).FirstCell<int>(0) <= 0)
            {
                SQL.X(Software.Saga,
                    @"if exists (select table_name from information_schema.tables where table_name = '{0}')
                insert into {1} (Pk_NewModelPersistence, Model, CreatedOn, ModifiedOn) select Pk_ModelPressistence, Model, getdate(), getdate() from {0}"
                    .FormatWith(OldDataStoreName, DataStoreName), SQL.EmptyParam);
            }

            DataStoreCreated = true;
        }

        const string updateQuery = "update {0} set Model = @value, ModifiedOn = getdate() where {1} = @key";
        /// <summary>
        /// Inserts by column position, relying on the column order key, Model, CreatedOn,
        /// ModifiedOn used when the table is created.
        /// </summary>
        const string insertQuery = "insert into {0} values(@key, @value, getdate(), getdate())";
        const string existsQuery = "select 1 from {0} where {1} = @key";
        const string fresherThanQuery = "select 1 from {0} where {1} = @key and ModifiedOn > @validity";
        const string loadQuery = "select Model from {0} where {1} = @key";

        public static void SerializeModel<T>(T m, string key)
        {
            CreateDataStore();

            var jsonString = new JsonSerializer<T>().SerializeToString(m);
            Save(key, jsonString);
        }

        public static T DeSerializeModel<T>(string key) where T : class
        {
            CreateDataStore();

            if (!Exists(key))
            {
                return null;
            }
            var jsonString = Load(key);

            return new JsonSerializer<T>().DeserializeFromString(jsonString);
        }

        public static T DeSerializeModel<T>(string key, System.DateTime fresherThan) where T : class
        {
            CreateDataStore();

            if (!IsFresherThan(key, fresherThan))
            {
                return null;
            }
            var jsonString = Load(key);

            return new JsonSerializer<T>().DeserializeFromString(jsonString);
        }

        /// <summary>
        /// Returns keys that contain pattern anywhere, because it is wrapped in %. Any % or _
        /// inside pattern also acts as a LIKE wildcard. For example, "#CaratericaoExtra#" matches
        /// every stored answer key.
        /// </summary>
        internal static IEnumerable<string> GetKeysLike(string pattern)
        {
            const string sql = @"SELECT {0} FROM {1} WHERE {0} LIKE @pattern";

            CreateDataStore();

            return
                SQL.Q(Software.Saga, string.Format(sql, PkField, DataStoreName),
                        SQL.Parameter("pattern", "%" + pattern + "%"))
                    .Distinct<string>(PkField);
        }

        /// <summary>
        /// Updates a key that is already stored and inserts otherwise, so callers need not know
        /// whether the key was saved before.
        /// </summary>
        static void Save(string key, string value)
        {
            CreateDataStore();

            if (!Exists(key))
            {
                Insert(key, value);
            }
            else
            {
                Update(key, value);
            }
        }

        static void Update(string key, string value)
        {
            SQL.X(Software.Saga,
                updateQuery.FormatWith(DataStoreName, PkField),
                SQL.Parameter("value", value),
                SQL.Parameter("key", key));
        }

        static void Insert(string key, string value)
        {
            SQL.X(Software.Saga,
                insertQuery.FormatWith(DataStoreName),
                SQL.Parameter("key", key),
                SQL.Parameter("value", value));
        }

        /// <summary>
        /// A stored key selects 1, so the result is true only when a row matched the key.
        /// </summary>
        static bool Exists(string key)
        {
            return SQL.Q(Software.Saga,
                    existsQuery.FormatWith(DataStoreName, PkField),
                    SQL.Parameter("key", key))
                .FirstCell(0) > 0;
        }

        static bool IsFresherThan(string key, System.DateTime validity)
        {
            return SQL.Q(Software.Saga,
                    fresherThanQuery.FormatWith(DataStoreName, PkField),
                    SQL.Parameter("key", key), SQL.Parameter("validity", validity))
                .FirstCell(0) > 0;
        }

        static string Load(string key)
        {
            return SQL.Q(Software.Saga,
                    loadQuery.FormatWith(DataStoreName, PkField),
                    SQL.Parameter("key", key))
                .FirstCell("");
        }
    }
}
