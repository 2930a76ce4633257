using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TellaVio.Entities;

namespace TellaVio.HandheldRepository.Libs
{
    /// <summary>
    /// The tables of the handheld's local database, one per entity the repositories store, with a
    /// column per stored property. The SQL names the tag columns vtag... (vtagid, vtagx ...) where
    /// the entities say ValleVik... (ValleVikID, ValleVikX ...): the table holds the vtag column and
    /// a generated ValleVik column that reads it, so a row reads back into the entity.
    /// </summary>
    public static class HandheldSchema
    {
        public static readonly IReadOnlyList<KeyValuePair<string, Type>> Tables = new[]
        {
            Table<Asset>("asset"), Table<Location>("location"), Table<Employee>("employee"),
            Table<ApplicationSetting>("applicationsetting"), Table<FixedValleVik>("fixedvtag"),
            Table<LocationHistory>("locationhistory"), Table<MaintenanceHistory>("maintenancehistory"),
            Table<CheckoutHistory>("checkouthistory"), Table<CustomField>("customfield"),
            Table<CustomFieldValue>("customfieldvalue"), Table<Sysuser>("sysuser"), Table<Reader>("reader"),
            Table<ConfigurationChange>("configurationchange"),
        };

        static KeyValuePair<string, Type> Table<T>(string name) => new KeyValuePair<string, Type>(name, typeof(T));

        /// <summary>The SQL name of a property: ValleVik... becomes vtag..., other names stay.</summary>
        public static string SqlName(string propertyName) => Regex.Replace(propertyName, "ValleVik", "vtag", RegexOptions.IgnoreCase).ToLowerInvariant();

        /// <summary>The stored properties of an entity: public, read/write, of a type SQLite holds.</summary>
        public static IEnumerable<PropertyInfo> StoredProperties(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && SqlType(p.PropertyType) != null);

        static string SqlType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(Guid)) return "varchar";
            if (type == typeof(bool) || type == typeof(byte) || type == typeof(short) || type == typeof(int) || type == typeof(long) || type.IsEnum) return "integer";
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal)) return "float";
            if (type == typeof(DateTimeOffset) || type == typeof(TimeSpan)) return "bigint";
            if (type == typeof(DateTime)) return "datetime";
            if (type == typeof(byte[])) return "blob";
            return null;
        }

        public static string CreateTableSql(string table, Type type)
        {
            var columns = new List<string> { "id integer primary key autoincrement" };
            var generated = new List<string>();
            foreach (var p in StoredProperties(type).Where(p => p.Name != "ID"))
            {
                string sqlName = SqlName(p.Name);
                columns.Add($"{sqlName} {SqlType(p.PropertyType)}");
                if (!sqlName.Equals(p.Name, StringComparison.OrdinalIgnoreCase))
                    generated.Add($"{p.Name} {SqlType(p.PropertyType)} GENERATED ALWAYS AS ({sqlName}) VIRTUAL");
            }
            return $"CREATE TABLE IF NOT EXISTS {table} ({string.Join(", ", columns.Concat(generated))})";
        }

        /// <summary>
        /// Inserts the entity's stored properties into the table and sets its new ID. Unlike
        /// sqlite-net's InsertAsync it leaves out properties SQLite cannot hold (a CustomField's list
        /// of values).
        /// </summary>
        public static async Task Insert(SQLiteAsyncConnection connection, string table, BusEntity entity)
        {
            var properties = StoredProperties(entity.GetType()).Where(p => p.Name != "ID" || entity.ID.HasValue).ToList();
            await connection.ExecuteAsync($"INSERT INTO {table} ({string.Join(",", properties.Select(p => SqlName(p.Name)))}) VALUES ({string.Join(",", properties.Select(_ => "?"))})",
                properties.Select(p => p.GetValue(entity)).ToArray()).ConfigureAwait(false);
            entity.ID = await connection.ExecuteScalarAsync<long>("select last_insert_rowid()").ConfigureAwait(false);
        }

        /// <summary>
        /// Creates what is missing, and registers each entity with the connection keyed by its ID, so
        /// Get and Insert of sqlite-net work by key.
        /// </summary>
        public static async Task Ensure(SQLiteAsyncConnection connection)
        {
            foreach (var table in Tables)
            {
                await connection.ExecuteAsync(CreateTableSql(table.Key, table.Value)).ConfigureAwait(false);
                await connection.GetMappingAsync(table.Value, CreateFlags.ImplicitPK | CreateFlags.AutoIncPK).ConfigureAwait(false);
            }
            await connection.ExecuteAsync(
                "CREATE VIEW IF NOT EXISTS v_locationhistory AS SELECT locationhistory.*, asset.name AS assetname, " +
                "asset.description AS assetdescription, location.name AS locationname FROM locationhistory " +
                "LEFT JOIN asset ON asset.id=locationhistory.assetid LEFT JOIN location ON location.id=locationhistory.locationid").ConfigureAwait(false);
        }
    }
}
