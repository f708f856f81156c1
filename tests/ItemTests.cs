/*
 * Checks how DefaultProvider stores localized items: one sf_Loc_Item row per item and culture, one
 * sf_Loc_Data row per key, read back through a freshly started provider. Tests read the stored
 * state either through a new provider or straight from the file with Scalar. A refused save is
 * expected to leave both the database and the in-memory item as they were. Store is the shared
 * helper that creates an item, fills it and saves it.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Globalization;
using Xunit;

using Nolics.ORMapper.Base;

namespace Telerik.Localization.Data.Tests
{
    public class ItemTests : ProviderTest
    {
        /// <summary>
        /// A fixed id used by all tests here; ForeignItem reports it too, so that item looks like a
        /// stored one.
        /// </summary>
        private static readonly Guid id = new Guid("3f2504e0-4f89-11d3-9a0c-0305e82c3301");
        private static readonly CultureInfo en = CultureInfo.GetCultureInfo("en-US");
        private static readonly CultureInfo de = CultureInfo.GetCultureInfo("de-DE");

        /// <summary>
        /// pairs alternate key and value, so their count must be even: for ("title", "Hello",
        /// "body", "Text") the loop runs with i = 0 and i = 2.
        /// </summary>
        private static void Store(DefaultProvider provider, Guid itemId, CultureInfo culture, params string[] pairs)
        {
            ILocalizedItem item = provider.CreateItem(itemId, culture);
            for (int i = 0; i < pairs.Length; i += 2)
            {
                item.SetValue(pairs[i], pairs[i + 1]);
            }
            provider.SaveItem(item);
        }

        [Fact]
        public void SaveItemStoresOneRowPerKey()
        {
            DefaultProvider provider = Start("/shop");
            ILocalizedItem item = provider.CreateItem(id, en);

            item.SetValue("title", "Hello");
            item.SetValue("body", "Text");
            // Setting "title" a second time replaces its value in memory instead of adding a pair,
            // which is why the save gives 2 data rows and not 3.
            item.SetValue("title", "Hi");
            Assert.Equal("Hi", item.GetValue("title"));
            provider.SaveItem(item);

            Assert.Equal(1, Scalar("SELECT COUNT(*) FROM sf_Loc_Item"));
            Assert.Equal(2, Scalar("SELECT COUNT(*) FROM sf_Loc_Data"));
            Assert.Equal("Hi", item.GetValue("title"));
            // A new provider has no in-memory items, so this reads the saved row from the
            // database.
            Assert.Equal("Text", Start("/shop").GetItem(id, en).GetValue("body"));
        }

        [Fact]
        public void GetItemReadsAndChangesPairsPerCulture()
        {
            DefaultProvider writer = Start("/shop");
            Store(writer, id, en, "title", "Hello", "body", "Text");
            // The de item shares the id with the en item, so sf_Loc_Data now holds 3 rows: two for
            // en and one for de.
            Store(writer, id, de, "title", "Hallo");

            DefaultProvider reader = Start("/shop");
            ILocalizedItem item = reader.GetItem(id, en);
            // Only the en pairs come back, and each pair points back to the item that holds it.
            Assert.Equal(2, item.Data.Count);
            foreach (ILocalizedData pair in item.Data)
            {
                Assert.Same(item, pair.Parent);
                Assert.Equal(pair.Value, item.GetValue(pair.Key));
            }
            item.SetValue("title", "Changed");
            reader.SaveItem(item);

            // Changing an existing key updates its row instead of adding one, so the count stays
            // at 3.
            Assert.Equal(3, Scalar("SELECT COUNT(*) FROM sf_Loc_Data"));
            DefaultProvider third = Start("/shop");
            Assert.Equal("Changed", third.GetItem(id, en).GetValue("title"));
            Assert.Equal("Text", third.GetItem(id, en).GetValue("body"));
            Assert.Equal("Hallo", third.GetItem(id, de).GetValue("title"));
            // An empty id, an unknown id, or a culture with no stored item is expected to give
            // null rather than throw.
            Assert.Null(third.GetItem(Guid.Empty, en));
            Assert.Null(third.GetItem(Guid.NewGuid(), en));
            Assert.Null(third.GetItem(id, CultureInfo.GetCultureInfo("fr-FR")));
        }

        /// <summary>
        /// An ILocalizedItem that no provider created; SaveItem is expected to refuse it with a
        /// NotSupportedException whose message names this type.
        /// </summary>
        private class ForeignItem : ILocalizedItem
        {
            public IList Data { get { return null; } }
            public Guid ItemID { get { return id; } }
            public CultureInfo Culture { get { return en; } }
            public string GetValue(string key) { return null; }
            public void SetValue(string key, string value) { }
        }

        [Fact]
        public void SaveItemRefusesWhatItCannotStore()
        {
            DefaultProvider provider = Start("/shop");
            Store(provider, id, en, "title", "Hello");

            Assert.Throws<ArgumentNullException>(() => provider.SaveItem(null));
            Assert.Contains("ForeignItem", Assert.Throws<NotSupportedException>(() => provider.SaveItem(new ForeignItem())).Message);
            DefaultProvider otherProvider = Start("/shop");
            ILocalizedItem other = otherProvider.GetItem(id, en);
            // The item comes from another provider instance. It is refused even though both
            // providers serve the same application and file.
            Assert.Equal("Item belongs to other provider than its cache.",
                Assert.Throws<InvalidOperationException>(() => provider.SaveItem(other)).Message);

            // The database refuses the last row of a save: nothing of it stays, in the file or the item.
            ILocalizedItem stale = provider.GetItem(id, en);
            other.SetValue("late", "stored elsewhere");
            // otherProvider stores the key "late" first. The save of stale below then adds the
            // same key again, and the database refuses it with a DbException.
            otherProvider.SaveItem(other);
            stale.SetValue("title", "Lost");
            stale.SetValue("late", "collides");
            Assert.ThrowsAny<DbException>(() => provider.SaveItem(stale));
            // The failed save is expected to restore the item's values, so "Lost" is gone from
            // memory as well as from the file.
            Assert.Equal("Hello", stale.GetValue("title"));
            Assert.Equal("Hello", Start("/shop").GetItem(id, en).GetValue("title"));

            ILocalizedItem longKey = provider.CreateItem(id, de);
            longKey.SetValue("short", "kept only in memory");
            longKey.SetValue(new string('k', 51), "too long");
            // A key of 51 characters is refused with LengthException before anything is written.
            Assert.Throws<LengthException>(() => provider.SaveItem(longKey));
            DefaultProvider longApplication = Start(new string('a', 51));
            // An application name of 51 characters is refused in the same way when the item is
            // saved.
            Assert.Throws<LengthException>(() => Store(longApplication, id, en, "title", "Hello"));

            // Only the first Store's item survives all the refusals. That leaves 1 item row and 2
            // data rows: "title" from Store and "late" saved by otherProvider.
            Assert.Equal(1, Scalar("SELECT COUNT(*) FROM sf_Loc_Item"));
            Assert.Equal(2, Scalar("SELECT COUNT(*) FROM sf_Loc_Data"));
        }
    }
}
