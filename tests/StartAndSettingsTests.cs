/*
 * Checks startup and variables. The first Start on an empty file is expected to create three
 * sf_Loc_ tables and store SchemaVersion as a global variable holding the provider assembly's
 * build number. Variables are kept per application unless set as global, and one never set reads
 * as an empty string.
 */
using Xunit;

namespace Telerik.Localization.Data.Tests
{
    public class StartAndSettingsTests : ProviderTest
    {
        private static readonly string build = typeof(DefaultProvider).Assembly.GetName().Version.Build.ToString();

        [Fact]
        public void StartOnEmptyDatabaseCreatesTablesAndSchemaVersion()
        {
            DefaultProvider first = Start("/shop");

            Assert.Equal(3, Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name LIKE 'sf_Loc_%'"));
            Assert.Equal(build, first.GetVariable("SchemaVersion", true));
            Assert.Equal("Microsoft SQL Server (version 2000) provider.", first.Description);
            Assert.Equal("/shop", first.Application);

            first.SetVariable("greeting", "hello");
            DefaultProvider second = Start("/shop");
            Assert.Equal("hello", second.GetVariable("greeting"));
            Assert.Equal(build, second.GetVariable("SchemaVersion", true));
        }

        [Fact]
        public void SettingsArePerApplicationUnlessGlobal()
        {
            DefaultProvider a = Start("/a");
            DefaultProvider b = Start("/b");

            a.SetVariable("color", "red");
            b.SetVariable("color", "blue");
            a.SetVariable("color", "green");
            a.SetVariable("currency", "EUR", true);

            Assert.Equal("green", Start("/a").GetVariable("color"));
            Assert.Equal("blue", b.GetVariable("color"));
            // Setting "color" twice in "/a" overwrites its row, so each application has one: 2
            // rows in all.
            Assert.Equal(2, Scalar("SELECT COUNT(*) FROM sf_Loc_Variable WHERE Name = 'color'"));
            Assert.Equal("EUR", b.GetVariable("currency", true));
            // A global variable is not seen by the per-application lookup, which gives an empty
            // string.
            Assert.Equal("", b.GetVariable("currency"));
            Assert.Equal("", a.GetVariable("never set"));
        }

        /// <summary>
        /// A stored SchemaVersion that is not a number, or is -1, is expected to be replaced by the
        /// current build at the next Start.
        /// </summary>
        [Theory]
        [InlineData("not a number")]
        [InlineData("-1")]
        public void StaleSchemaVersionIsUpgradedAtNextStart(string stored)
        {
            Start("/shop").SetVariable("SchemaVersion", stored, true);

            Assert.Equal(build, Start("/shop").GetVariable("SchemaVersion", true));
        }
    }
}
