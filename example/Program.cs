/*
 * Looks up the item for the given id and culture, creating it when GetItem returns null, stores
 * each remaining argument on it and saves it once. It then lists every item that GetItems returns,
 * one line for the id and culture and one for each data pair. The exit code is 2 when fewer than
 * three arguments are given, otherwise 0.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;

using Telerik.Localization;
using Telerik.Localization.Data;

namespace Example
{
    /// <summary>
    /// Does the host's part: starts DefaultProvider as a host does, stores the key=value pairs
    /// given for one item, then prints every item of the application.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: Example.exe application item-id culture [key=value ...]");
                return 2;
            }
            DefaultProvider provider = new DefaultProvider();
            NameValueCollection config = new NameValueCollection();
            config.Add("connectionStringName", "Localization");
            config.Add("applicationName", args[0]);
            provider.Initialize("Localization", config);

            // A malformed id throws FormatException and an unknown culture name throws
            // CultureNotFoundException, both before anything is saved.
            Guid id = new Guid(args[1]);
            CultureInfo culture = CultureInfo.GetCultureInfo(args[2]);
            ILocalizedItem item = provider.GetItem(id, culture) ?? provider.CreateItem(id, culture);
            for (int i = 3; i < args.Length; i++)
            {
                // The argument is split at its first '=', so "title=a=b" stores key "title" with
                // value "a=b".
                int split = args[i].IndexOf('=');
                item.SetValue(args[i].Substring(0, split), args[i].Substring(split + 1));
            }
            provider.SaveItem(item);

            foreach (ILocalizedItem each in provider.GetItems())
            {
                Console.WriteLine(each.ItemID + " " + each.Culture.Name);
                foreach (ILocalizedData pair in each.Data)
                {
                    Console.WriteLine("  " + pair.Key + " = " + pair.Value);
                }
            }
            return 0;
        }
    }
}
