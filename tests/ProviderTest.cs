/*
 * A base class for the provider tests. Its constructor deletes the SQLite file named by the
 * "Localization" connection string, so each test starts empty. Start configures a new
 * DefaultProvider the way the provider model would, and Scalar reads the file without going
 * through any provider. Parallel runs are switched off because all tests share that one file.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data.Common;
using System.IO;
using Xunit;

using Telerik.Localization.Data;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telerik.Localization.Data.Tests
{
    /// <summary>
    /// Each test starts on a fresh SQLite file and starts providers as a host does.
    /// </summary>
    public abstract class ProviderTest
    {
        private static readonly ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["Localization"];

        protected ProviderTest()
        {
            // This expects a connection string of the form "Data Source=path": "Data
            // Source=loc.db" leaves "loc.db". File.Delete does nothing when the file does not
            // exist.
            File.Delete(settings.ConnectionString.Substring("Data Source=".Length));
        }

        protected static DefaultProvider Start(string application)
        {
            // A new instance on every call, so two providers share the file but no in-memory
            // state.
            DefaultProvider provider = new DefaultProvider();
            NameValueCollection config = new NameValueCollection();
            config.Add("connectionStringName", "Localization");
            config.Add("applicationName", application);
            provider.Initialize("Localization", config);
            return provider;
        }

        /// <summary>
        /// What a query on the file itself answers.
        /// </summary>
        protected static long Scalar(string sql)
        {
            using (DbConnection connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection())
            {
                connection.ConnectionString = settings.ConnectionString;
                connection.Open();
                DbCommand command = connection.CreateCommand();
                command.CommandText = sql;
                // Convert accepts whatever numeric type the driver returns for COUNT(*).
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }
    }
}
