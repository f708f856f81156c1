/*
 * Stores localization items and named string variables through an ORM data provider that
 * Initialize sets up, and every other method depends on it. Items are keyed by the provider's
 * application name plus an item id and culture. Variables are keyed by application and name, with
 * "_" as the application for global ones. Writes run in ORM transactions: creating or loading an
 * item ties it to a transaction, and SaveItem or DeleteItem later commit that transaction.
 * Initialize also compares a stored schema version with the assembly build number and upgrades the
 * database when they differ or cannot be read.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Security.Permissions;

using Nolics.ORMapper.Base;
using Telerik.DataAccess;
using Telerik.Localization.Data.Resources;

namespace Telerik.Localization.Data
{
    public class DefaultProvider : LocalizationProvider
    {
        /// <summary>
        /// Application name read from the configuration in Initialize; it scopes every item query
        /// and every non-global variable.
        /// </summary>
        private string app;
        /// <summary>
        /// ORM data provider bound to the configured connection string; it is null until Initialize
        /// assigns it.
        /// </summary>
        private OdbDataProvider odbProvider;
        
        public override string Application
        {
            get { return this.app; }
        }

        public override void SetVariable(string name, string value)
        {
            this.SetVariable(name, value, false);
        }

        /// <summary>
        /// Loads the variable by its primary key. If it is absent, it is created in a new
        /// transaction; otherwise the loaded one is joined, so a single Commit covers both insert
        /// and update. With global set, the key uses "_" in place of the application name, so the
        /// value is shared across applications.
        /// </summary>
        public override void SetVariable(string name, string value, bool global)
        {
            Transaction tran = new Transaction();
            Variable key = new Variable();
            key.Application = (global ? "_" : this.app);
            key.Name = name;

            Variable v = OdbClass.LoadByPrimaryKey(key, this.odbProvider, ObDataCache.Current) as Variable;

            if (v == null)
            {
                // The lookup key object itself becomes the new row, since it already holds
                // Application and Name.
                tran.Create(v = key, this.odbProvider);
            }
            else
            {
                tran.Join(v);
            }

            v.Value = value;

            tran.Commit();
        }

        public override string GetVariable(string name)
        {
            return this.GetVariable(name, false);
        }

        /// <summary>
        /// Returns String.Empty, not null, when no variable exists, so callers cannot tell a
        /// missing variable from one set to an empty string.
        /// </summary>
        public override string GetVariable(string name, bool global)
        {
            Variable v = new Variable();

            v.Application = (global ? "_" : this.app);
            v.Name = name;

            v = OdbClass.LoadByPrimaryKey(v, this.odbProvider, ObDataCache.Current) as Variable;

            if (v != null)
            {
                return v.Value;
            }

            return String.Empty;
        }

        /// <summary>
        /// The new item is registered with a fresh transaction but not committed here.
        /// </summary>
        public override ILocalizedItem CreateItem(Guid id)
        {
            Transaction tran = new Transaction();
            LocalizedItem item = new LocalizedItem();

            item.Application = this.app;
            item.ItemID = id;

            tran.Create(item, this.odbProvider);

            return item;
        }

        public override ILocalizedItem CreateItem(Guid id, CultureInfo culture)
        {
            Transaction tran = new Transaction();
            LocalizedItem item = new LocalizedItem();
            
            item.Application = this.app;
            item.ItemID = id;
            item.Culture = culture;

            tran.Create(item, this.odbProvider);
            
            return item;
        }

        /// <summary>
        /// Commits the item's pending changes through the transaction the item reports as current.
        /// An item with none gets a new one: the item is created in it when its state is None and
        /// joined otherwise. GetItem joins loaded items to a transaction, so changes made to them
        /// are committed here.
        /// </summary>
        public override void SaveItem(ILocalizedItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            IOdbClass i = item as IOdbClass;

            if (i == null)
            {
                throw new NotSupportedException(
                    String.Format(Messages.NotSupportedType, item.GetType().Name, typeof(LocalizedItem).Name));
            }

            // Items in state None are not yet bound to a provider, so the ownership check applies
            // only to items already created or loaded.
            if (i.CurrentState != OdbObjectStates.None && i.Provider != this.odbProvider)
            {
                throw new InvalidOperationException(Messages.ItemBelongsToOtherProvider);
            }

            Transaction tran = i.CurrentTransaction;

            if (tran == null)
            {
                tran = new Transaction();

                if (i.CurrentState == OdbObjectStates.None)
                {
                    tran.Create(i, this.odbProvider);
                }
                else
                {
                    tran.Join(i);
                }
            }

            tran.Commit();
        }

        /// <summary>
        /// Deletes every culture's row for the id within the current application in one
        /// transaction; an id with no rows commits a transaction with no deletions.
        /// </summary>
        public override void DeleteItem(Guid id)
        {
            Transaction tran = new Transaction();

            foreach (LocalizedItem i in this.GetItems(id))
            {
                tran.Delete(i);
            }
            
            tran.Commit();
        }

        /// <summary>
        /// GetItem returns null for Guid.Empty or a missing item, and the overload below then
        /// throws ArgumentNullException.
        /// </summary>
        public override void DeleteItem(Guid id, CultureInfo culture)
        {
            this.DeleteItem(this.GetItem(id, culture));
        }

        public override void DeleteItem(ILocalizedItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            IOdbClass i = item as IOdbClass;

            if (i == null)
            {
                throw new NotSupportedException(
                    String.Format(Messages.NotSupportedType, item.GetType().Name, typeof(LocalizedItem).Name));
            }

            // Unlike SaveItem, there is no exemption for state None, so an item whose provider is
            // not this one is rejected whatever its state.
            if (i.Provider != this.odbProvider)
            {
                throw new InvalidOperationException(Messages.ItemBelongsToOtherProvider);
            }

            Transaction tran = i.CurrentTransaction;

            if (tran == null)
            {
                tran = new Transaction();
            }

            tran.Delete(i);

            tran.Commit();
        }

        /// <summary>
        /// Guid.Empty short-circuits to null without a database query. A loaded item with no
        /// transaction is joined to a new one, so a later SaveItem or DeleteItem can commit its
        /// changes.
        /// </summary>
        public override ILocalizedItem GetItem(Guid id, CultureInfo culture)
        {
            if (id == Guid.Empty)
            {
                return null;
            }

            LocalizedItem item = new LocalizedItem();

            item.ItemID = id;
            item.Application = this.Application;
            item.Culture = culture;

            item = OdbClass.LoadByPrimaryKey(item, this.odbProvider, ObDataCache.Current) as LocalizedItem;
            
            if (item != null)
            {
                IOdbClass odbItem = item as IOdbClass;

                if (odbItem.CurrentTransaction == null)
                {
                    new Transaction().Join(odbItem);
                }
            }

            return item;
        }

        /// <summary>
        /// Loads all items of the current application, across every id and culture.
        /// </summary>
        public override IList GetItems()
        {
            LocalizedItems items = new LocalizedItems();
            items.Provider = this.odbProvider;
            items.Application = this.Application;

            items.LoadAll();

            return items;
        }

        public override IList GetItems(Guid id)
        {
            LocalizedItems items = new LocalizedItems();
            items.Provider = this.odbProvider;
            items.Application = this.Application;
            items.ItemID = id;

            items.LoadAll();

            return items;
        }

        /// <summary>
        /// Order matters here: the application and the ORM provider are set before the first
        /// GetVariable, and the schema check runs before base.Initialize. The lock serializes
        /// concurrent calls on the same instance.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            lock (this)
            {
                if (String.IsNullOrEmpty(name))
                {
                    name = "DefaultLocalizationProvider";
                }
                // config is indexed here without a null check; an empty or missing description is
                // replaced with the default provider text.
                if (String.IsNullOrEmpty(config["description"]))
                {
                    config.Remove("description");
                    config.Add("description", Messages.ProviderDescription);
                }
                
                this.app = ApplicationHelper.GetApplication(config);

                Assembly libAssembly = Assembly.GetExecutingAssembly();

                DataConnection.Initialize(false, libAssembly);

                // Every later call in this method reads or writes through this provider, so it
                // must be assigned before the version check.
                this.odbProvider = NolicsHelper.SetConnection(config["connectionStringName"], name);

                bool needsUpgrade = false;

                // Example: build 1234 with a stored "1234" skips the upgrade, while a stored
                // "1233", an empty value or text that Int32.Parse rejects all set needsUpgrade.
                // Any exception, including one from the lookup itself, also forces the upgrade.
                try
                {
                    string value = this.GetVariable("SchemaVersion", true);

                    if (String.IsNullOrEmpty(value) || (Int32.Parse(value) != libAssembly.GetName().Version.Build))
                    {
                        needsUpgrade = true;
                    }
                }
                catch
                {
                    needsUpgrade = true;
                }
        
                if (needsUpgrade)
                {
                    //check whether the requested security permissions are granted
                    SecurityPermission permission = new SecurityPermission(PermissionState.Unrestricted);

                    // The upgrade is attempted only when unrestricted security permission is
                    // granted; otherwise initialization stops with
                    // ProviderDatabaseUpgradeException.
                    if (!SecurityManager.IsGranted(permission))
                    {
                        throw new ProviderDatabaseUpgradeException(this);
                    }

                    this.odbProvider.Upgrade();

                    // The build number is recorded only after Upgrade returns, so an Upgrade that
                    // throws leaves the old version stored and the next Initialize tries again.
                    this.SetVariable("SchemaVersion", libAssembly.GetName().Version.Build.ToString(), true);
                }

                base.Initialize(name, config);

                // These keys are removed only after base.Initialize has received the full
                // collection.
                config.Remove("name");
                config.Remove("connectionStringName");                
            }
        }
    }
}
