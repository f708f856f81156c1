// Stand-in for the Nolics ORMapper's data layer: class metadata read by reflection, the provider
// over an ADO.NET connection (SQLite here), the identity map, and loading rows into objects.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace Nolics.ORMapper.Base
{
    /// <summary>
    /// A persistent class's table, columns and key columns (in ordinal order).
    /// </summary>
    internal class OdbMeta
    {
        private static readonly Dictionary<Type, OdbMeta> known = new Dictionary<Type, OdbMeta>();
        internal static readonly List<OdbMeta> Registered = new List<OdbMeta>();

        internal readonly string Table;
        internal readonly List<string> Columns = new List<string>();
        internal readonly List<string> SqlTypes = new List<string>();
        internal readonly Dictionary<string, string> ColumnOfProperty = new Dictionary<string, string>();
        internal readonly List<string> Keys;

        private OdbMeta(Type type)
        {
            this.Table = ((NObjectAttribute)Attribute.GetCustomAttribute(type, typeof(NObjectAttribute))).TableName;
            SortedList<int, string> keys = new SortedList<int, string>();
            foreach (PropertyInfo p in type.GetProperties())
            {
                StringValueAttribute s = p.GetCustomAttribute<StringValueAttribute>();
                string sqlType = s != null ? (s.Length > 0 ? "varchar(" + s.Length + ")" : "text")
                    : p.IsDefined(typeof(GuidValueAttribute)) ? "uniqueidentifier"
                    : p.IsDefined(typeof(IntegerValueAttribute)) ? "int" : null;
                if (sqlType == null)
                {
                    continue;
                }
                string column = (s != null ? s.FieldName : null) ?? p.Name;
                this.Columns.Add(column);
                this.SqlTypes.Add(sqlType);
                this.ColumnOfProperty[p.Name] = column;
                NControlPropertyAttribute key = p.GetCustomAttribute<NControlPropertyAttribute>();
                if (key != null)
                {
                    keys.Add(key.Ordinal, column);
                }
            }
            this.Keys = keys.Values.ToList();
        }

        internal static OdbMeta Of(Type type)
        {
            lock (known)
            {
                OdbMeta meta;
                if (!known.TryGetValue(type, out meta))
                {
                    known[type] = meta = new OdbMeta(type);
                }
                return meta;
            }
        }

        internal static void Register(Type type)
        {
            lock (Registered)
            {
                Registered.Add(Of(type));
            }
        }

        /// <summary>
        /// " WHERE c0 = @pN AND ...", with the values appended to the statement's parameters.
        /// </summary>
        internal static string Where(IEnumerable<string> columns, IList<object> keys, List<object> values)
        {
            List<string> terms = new List<string>();
            foreach (string column in columns)
            {
                terms.Add(column + " = @p" + values.Count);
                values.Add(keys[terms.Count - 1]);
            }
            return " WHERE " + String.Join(" AND ", terms);
        }
    }

    /// <summary>
    /// A database: a connection string and the ADO.NET provider name that opens it.
    /// </summary>
    public class OdbDataProvider
    {
        internal static OdbDataProvider Default;

        private readonly string connectionString;
        private readonly DbProviderFactory factory;

        public OdbDataProvider(string connectionString, string providerName)
        {
            this.connectionString = connectionString;
            this.factory = DbProviderFactories.GetFactory(providerName);
        }

        internal DbConnection Open()
        {
            DbConnection connection = this.factory.CreateConnection();
            connection.ConnectionString = this.connectionString;
            connection.Open();
            return connection;
        }

        internal static DbCommand Command(DbConnection connection, string sql, IList<object> values)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Count; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        /// <summary>
        /// Creates the table of every registered class that the database lacks.
        /// </summary>
        public void Upgrade()
        {
            using (DbConnection connection = this.Open())
            {
                foreach (OdbMeta meta in OdbMeta.Registered)
                {
                    string columns = String.Join(", ", meta.Columns.Select((c, i) => c + " " + meta.SqlTypes[i]));
                    string sql = "CREATE TABLE IF NOT EXISTS " + meta.Table + " (" + columns
                        + ", PRIMARY KEY (" + String.Join(", ", meta.Keys) + "))";
                    using (DbCommand command = Command(connection, sql, new object[0]))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The identity map: per provider and primary key (whose type names the class), the one
    /// loaded instance.
    /// </summary>
    public class ObDataCache
    {
        public static readonly ObDataCache Current = new ObDataCache();

        private readonly Dictionary<OdbDataProvider, Dictionary<ObKey, object>> maps =
            new Dictionary<OdbDataProvider, Dictionary<ObKey, object>>();

        internal Dictionary<ObKey, object> Of(OdbDataProvider provider)
        {
            Dictionary<ObKey, object> map;
            if (!this.maps.TryGetValue(provider, out map))
            {
                this.maps[provider] = map = new Dictionary<ObKey, object>();
            }
            return map;
        }
    }

    public static class OdbClass
    {
        /// <summary>
        /// The stored object whose key fields obj carries, or null.
        /// </summary>
        public static object LoadByPrimaryKey(object obj, OdbDataProvider provider, ObDataCache cache)
        {
            return LoadByKey(obj.GetType(), ((IOdbClass)obj).GetPrimaryKey(), provider, cache);
        }

        internal static object LoadByKey(Type type, ObKey key, OdbDataProvider provider, ObDataCache cache)
        {
            object found;
            if (key.IsNull)
            {
                return null;
            }
            if (cache.Of(provider).TryGetValue(key, out found))
            {
                return found;
            }
            List<object> values = new List<object>();
            string where = OdbMeta.Where(OdbMeta.Of(type).Keys, key.Keys(), values);
            return GroupLoader.Load(type, provider, cache, where, values).FirstOrDefault();
        }
    }

    /// <summary>
    /// The objects that one SELECT brought in.
    /// </summary>
    public class GroupLoader
    {
        internal readonly List<object> Objects = new List<object>();

        internal static List<object> Load(Type type, OdbDataProvider provider, ObDataCache cache, string where, List<object> values)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (DbConnection connection = provider.Open())
            using (DbCommand command = OdbDataProvider.Command(connection, "SELECT * FROM " + OdbMeta.Of(type).Table + where, values))
            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.GetValue(i);
                    }
                    rows.Add(row);
                }
            }
            GroupLoader loader = new GroupLoader();
            List<object> result = new List<object>();
            List<IOdbView> fresh = new List<IOdbView>();
            foreach (Dictionary<string, object> row in rows)
            {
                IOdbView obj = (IOdbView)Activator.CreateInstance(type);
                IOdbView loaded = obj.LoadDSData(new OdbSerializationLoad(row, provider, cache, loader));
                if (loaded == obj)
                {
                    fresh.Add(obj);
                }
                result.Add(loaded);
            }
            foreach (IOdbView obj in fresh)
            {
                obj.LoadedDSData(loader);
            }
            return result;
        }
    }

    public class OdbSerializationLoad
    {
        private readonly Dictionary<string, object> row;
        internal readonly OdbDataProvider Provider;
        internal readonly ObDataCache Cache;
        internal readonly GroupLoader Loader;

        internal OdbSerializationLoad(Dictionary<string, object> row, OdbDataProvider provider, ObDataCache cache, GroupLoader loader)
        {
            this.row = row;
            this.Provider = provider;
            this.Cache = cache;
            this.Loader = loader;
        }

        /// <summary>
        /// The row's value of the column (null for SQL NULL); a row just read is its own original.
        /// </summary>
        public object GetValue(string column, bool original)
        {
            object value = this.row[column];
            return value is DBNull ? null : value;
        }
    }

    /// <summary>
    /// Named values with their originals, as a query or an object hands them to the ORM.
    /// </summary>
    public class OdbQuerySerialization
    {
        internal readonly List<string> Columns = new List<string>();
        internal readonly List<object> Values = new List<object>();
        internal readonly List<object> Originals = new List<object>();

        public void SetValue(string column, object obj, object value, object orgValue, Type type)
        {
            this.Columns.Add(column);
            this.Values.Add(value);
            this.Originals.Add(orgValue);
        }
    }

    /// <summary>
    /// One object's row, with the table and the action that its class and state ask for.
    /// </summary>
    public class OdbSerializationSave : OdbQuerySerialization
    {
        internal OdbMeta Meta;
        internal OdbObjectStates State;

        internal void Run(DbTransaction transaction)
        {
            List<object> values = new List<object>();
            string sql;
            if (this.State == OdbObjectStates.New)
            {
                values.AddRange(this.Values);
                sql = "INSERT INTO " + this.Meta.Table + " (" + String.Join(", ", this.Columns) + ") VALUES ("
                    + String.Join(", ", this.Columns.Select((c, i) => "@p" + i)) + ")";
            }
            else if (this.State == OdbObjectStates.Loaded)
            {
                values.AddRange(this.Values);
                sql = "UPDATE " + this.Meta.Table + " SET " + String.Join(", ", this.Columns.Select((c, i) => c + " = @p" + i));
            }
            else if (this.State == OdbObjectStates.Deleted)
            {
                sql = "DELETE FROM " + this.Meta.Table;
            }
            else
            {
                return;
            }
            if (this.State != OdbObjectStates.New)
            {
                sql += OdbMeta.Where(this.Meta.Keys, this.Meta.Keys.Select(k => this.Originals[this.Columns.IndexOf(k)]).ToList(), values);
            }
            using (DbCommand command = OdbDataProvider.Command(transaction.Connection, sql, values))
            {
                command.Transaction = transaction;
                command.ExecuteNonQuery();
            }
        }
    }
}
