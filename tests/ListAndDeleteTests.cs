/*
 * Checks listing and deleting of items. StoreShop saves two ids in two cultures under "/shop",
 * giving 4 items with 8 data rows. Each item's "title" is its culture name and its "body" is its
 * id. The tests then expect lists to stay within one application and deletes to take the data rows
 * of an item with it.
 */
using System;
using System.Globalization;
using Xunit;

namespace Telerik.Localization.Data.Tests
{
    public class ListAndDeleteTests : ProviderTest
    {
        /// <summary>
        /// Static fields, so the Guids are made once and shared by every test in this class. Each
        /// test still starts on an empty file.
        /// </summary>
        private static readonly Guid first = Guid.NewGuid();
        private static readonly Guid second = Guid.NewGuid();
        private static readonly CultureInfo en = CultureInfo.GetCultureInfo("en-US");
        private static readonly CultureInfo de = CultureInfo.GetCultureInfo("de-DE");

        private static DefaultProvider StoreShop()
        {
            DefaultProvider provider = Start("/shop");
            foreach (Guid id in new[] { first, second })
            {
                foreach (CultureInfo culture in new[] { en, de })
                {
                    ILocalizedItem item = provider.CreateItem(id, culture);
                    item.SetValue("title", culture.Name);
                    item.SetValue("body", id.ToString());
                    provider.SaveItem(item);
                }
            }
            return provider;
        }

        [Fact]
        public void GetItemsListsTheApplicationsItems()
        {
            StoreShop();
            DefaultProvider blog = Start("/blog");
            // An item with no pairs under another application. shop.GetItems leaves it out (4),
            // but LoadAll on an unfiltered query counts every row (5).
            blog.SaveItem(blog.CreateItem(first, en));

            DefaultProvider shop = Start("/shop");
            Assert.Equal(4, shop.GetItems().Count);
            Assert.Equal(2, shop.GetItems(first).Count);
            foreach (ILocalizedItem item in shop.GetItems(first))
            {
                Assert.Equal(first, item.ItemID);
                Assert.Equal(item.Culture.Name, item.GetValue("title"));
                Assert.Equal(2, item.Data.Count);
            }
            // The query filtered by application and id finds the same 2 items that GetItems(first)
            // lists.
            Assert.Equal(2, LocalizedItems.GetResults("/shop", first).Count);
            LocalizedItemsQuery all = new LocalizedItemsQuery();
            all.LoadAll();
            Assert.Equal(5, all.Count);
        }

        [Fact]
        public void DeleteItemRemovesItemsWithTheirPairs()
        {
            DefaultProvider provider = StoreShop();

            // Deleting by id alone removes the item in every culture.
            provider.DeleteItem(first);
            Assert.Null(provider.GetItem(first, en));
            Assert.Null(provider.GetItem(first, de));
            provider.DeleteItem(second, de);
            Assert.Null(provider.GetItem(second, de));
            provider.DeleteItem(provider.GetItem(second, en));

            Assert.Empty(Start("/shop").GetItems());
            // The data rows go with their items, so none of the 8 remain.
            Assert.Equal(0, Scalar("SELECT COUNT(*) FROM sf_Loc_Data"));
        }

        [Fact]
        public void DeleteItemLeavesOtherItemsAndRefusesMissingOrForeignOnes()
        {
            DefaultProvider provider = StoreShop();

            provider.DeleteItem(first);
            provider.DeleteItem(second, de);

            DefaultProvider other = Start("/shop");
            Assert.Equal(second.ToString(), other.GetItem(second, en).GetValue("body"));
            // Deleting first removes 4 data rows and deleting second in de removes 2. That leaves
            // the 2 pairs of second in en.
            Assert.Equal(2, Scalar("SELECT COUNT(*) FROM sf_Loc_Data"));
            // Deleting a culture that has no stored item is expected to throw
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => provider.DeleteItem(second, CultureInfo.GetCultureInfo("fr-FR")));
            // An item read by another provider is refused, and the next line checks that it is
            // still stored.
            Assert.Throws<InvalidOperationException>(() => provider.DeleteItem(other.GetItem(second, en)));
            Assert.NotNull(other.GetItem(second, en));
        }

        [Fact]
        public void ToolboxEntryResolvesToTheQuery()
        {
            // The toolbox entry type is expected to report the query class as its actual type.
            Assert.Equal(typeof(LocalizedItems), new LocalizedItems_TB().ActualType());
        }
    }
}
