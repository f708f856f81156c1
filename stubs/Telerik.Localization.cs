// Stand-in for the host's localization types (Telerik.Localization): the provider base class that
// the host loads through the provider model, and the item interfaces it hands to its callers.
using System;
using System.Collections;
using System.Configuration.Provider;
using System.Globalization;

namespace Telerik.Localization
{
    public abstract class LocalizationProvider : ProviderBase
    {
        public abstract string Application { get; }

        public abstract void SetVariable(string name, string value);

        public abstract void SetVariable(string name, string value, bool global);

        public abstract string GetVariable(string name);

        public abstract string GetVariable(string name, bool global);

        public abstract ILocalizedItem CreateItem(Guid id);

        public abstract ILocalizedItem CreateItem(Guid id, CultureInfo culture);

        public abstract void SaveItem(ILocalizedItem item);

        public abstract void DeleteItem(Guid id);

        public abstract void DeleteItem(Guid id, CultureInfo culture);

        public abstract void DeleteItem(ILocalizedItem item);

        public abstract ILocalizedItem GetItem(Guid id, CultureInfo culture);

        public abstract IList GetItems();

        public abstract IList GetItems(Guid id);
    }

    public interface ILocalizedItem
    {
        IList Data { get; }

        Guid ItemID { get; }

        CultureInfo Culture { get; }

        string GetValue(string key);

        void SetValue(string key, string value);
    }

    public interface ILocalizedData
    {
        ILocalizedItem Parent { get; }

        string Key { get; }

        string Value { get; }
    }
}
