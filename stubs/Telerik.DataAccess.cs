// Stand-in for the host's data-access helpers (Telerik.DataAccess): the application name, the
// registration of persistent classes with the ORM, and the ORM connection of a provider.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.Reflection;

using Nolics.ORMapper.Base;

namespace Telerik.DataAccess
{
    public static class ApplicationHelper
    {
        public static string GetApplication(NameValueCollection config)
        {
            string app = config["applicationName"];
            return String.IsNullOrEmpty(app) ? "/" : app;
        }
    }

    public static class DataConnection
    {
        private static readonly List<Assembly> initialized = new List<Assembly>();

        /// <summary>
        /// Registers the assembly's persistent classes (those with NObject) with the ORM, once.
        /// </summary>
        public static void Initialize(bool reinitialize, Assembly assembly)
        {
            lock (initialized)
            {
                if (initialized.Contains(assembly))
                {
                    return;
                }
                initialized.Add(assembly);
                foreach (Type type in assembly.GetTypes())
                {
                    if (Attribute.IsDefined(type, typeof(NObjectAttribute)))
                    {
                        OdbMeta.Register(type);
                    }
                }
            }
        }
    }

    public static class NolicsHelper
    {
        /// <summary>
        /// A new ORM provider over the named connection string, which also becomes the default
        /// for queries whose Provider is unset.
        /// </summary>
        public static OdbDataProvider SetConnection(string connectionStringName, string name)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[connectionStringName ?? String.Empty];
            if (settings == null)
            {
                throw new ProviderException(String.Format(
                    "Provider '{0}': the connection string '{1}' is not in the configuration file.", name, connectionStringName));
            }
            OdbDataProvider.Default = new OdbDataProvider(settings.ConnectionString, settings.ProviderName);
            return OdbDataProvider.Default;
        }
    }

    public class ProviderDatabaseUpgradeException : ProviderException
    {
        public ProviderDatabaseUpgradeException(ProviderBase provider)
            : base(String.Format(
                "The database of provider '{0}' needs an upgrade that the code is not permitted to run.",
                provider.Name ?? provider.GetType().FullName))
        {
        }
    }
}
