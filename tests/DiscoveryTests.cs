/*
 * Tests the discovery and configuration tasks. Each entry point, run through the host, must store
 * the value from its endpoint as a string in the StoreConfiguration container.
 * OemDiscoveryController fetches again only when forced, and a failed refresh of any kind leaves
 * the stored values alone. Two of the tasks also count their runs in TaskSettings and register
 * themselves again only on the first run.
 */
using System.Threading.Tasks;
using WinStore.Core.Configuration;
using WinStore.OemDiscovery;
using Windows.ApplicationModel.Background;
using Xunit;

namespace WinStoreTasks.Tests
{
    public class DiscoveryTests : HostTest
    {
        /// <summary>
        /// Several entry point names share one endpoint and one key, so each name in the table has
        /// to reach the same refresh.
        /// </summary>
        [Theory]
        [InlineData("WinStoreTasks.MoDiscoveryBackgroundTask", "modiscovery", "MOID")]
        [InlineData("WinStoreTasks.MODiscoveryTask2", "modiscovery", "MOID")]
        [InlineData("WinStoreTasks.MODiscoveryTask", "modiscovery", "MOID")]
        [InlineData("WinStoreTasks.UiccPinLockStateRunner", "modiscovery", "MOID")]
        [InlineData("WinStoreTasks.UICCPinLockStateChangeTask", "modiscovery", "MOID")]
        [InlineData("WinStoreTasks.OemDiscoveryBackgroundTask", "oemdiscovery", "OEMID")]
        [InlineData("WinStoreTasks.OemDiscoveryTask", "oemdiscovery", "OEMID")]
        [InlineData("WinStoreTasks.OEMDiscoveryTask", "oemdiscovery", "OEMID")]
        [InlineData("WinStoreTasks.StoreConfigurationTask", "configuration", "UpdateDownloadLimit")]
        public async Task TaskRefreshesItsValues(string entryPoint, string endpoint, string key)
        {
            // The endpoint answers with the JSON number 42, and the stored value must be the text
            // "42".
            Serve(endpoint, "{\"" + key + "\": 42}");

            await RunAsync(entryPoint);

            Assert.Equal("42", Container("StoreConfiguration").Values[key]);
        }

        [Fact]
        public async Task FreshValuesAreFetchedAgainOnlyWhenForced()
        {
            Serve("oemdiscovery", "{\"OEMID\": \"first\"}");
            // The first call fetches, and the second finds the values still fresh and makes no
            // request, so "first" stays; passing true forces the fetch that brings in "second".
            await OemDiscoveryController.EnsureFreshnessAsync();
            Serve("oemdiscovery", "{\"OEMID\": \"second\"}");

            await OemDiscoveryController.EnsureFreshnessAsync();
            Assert.Equal("first", StoreConfiguration.Oemid);

            await OemDiscoveryController.EnsureFreshnessAsync(true);
            Assert.Equal("second", StoreConfiguration.Oemid);
        }

        [Theory]
        [InlineData("404")]
        [InlineData("no server")]
        [InlineData("bad JSON")]
        public async Task FailedRefreshKeepsTheStoredValues(string failure)
        {
            // Two values are stored first so that each kind of failure can be checked for a
            // partial overwrite.
            Serve("oemdiscovery", "{\"OEMID\": \"kept\", \"SCMID\": \"kept\"}");
            await OemDiscoveryController.RunAsync();

            switch (failure)
            {
                case "404": Serve("oemdiscovery", null); break;
                case "no server": UseStoppedServer(); break;
                // The truncated body already holds a complete new OEMID before it breaks off, so
                // keeping "kept" shows that nothing from a body that fails to parse is applied.
                default: Serve("oemdiscovery", "{\"OEMID\": \"new\", \"SCMID\": "); break;
            }
            await OemDiscoveryController.RunAsync();

            Assert.Equal("kept", StoreConfiguration.Oemid);
            Assert.Equal("kept", StoreConfiguration.Scmid);
        }

        [Theory]
        [InlineData("WinStoreTasks.MODiscoveryTask2", "MODiscoveryTaskCount", "MODiscoveryTask2")]
        [InlineData("WinStoreTasks.OemDiscoveryTask", "OemDiscoveryTaskCount", "OemDiscoveryTask")]
        public async Task TaskCountsItsRunsAndReregistersOnTheFirst(string entryPoint, string countKey, string registration)
        {
            await RunAsync(entryPoint);
            // The first run stores the count "1" and leaves exactly one registration under the
            // task's name.
            Assert.Equal("1", TaskSettings.GetStringValue(countKey));
            var registered = Assert.Single(BackgroundTaskRegistration.AllTasks.Values, task => task.Name == registration);

            await RunAsync(entryPoint);
            Assert.Equal("2", TaskSettings.GetStringValue(countKey));
            // On the second run the count rises to 2, and Assert.Same shows that the registration
            // was kept, not replaced.
            Assert.Same(registered, Assert.Single(BackgroundTaskRegistration.AllTasks.Values, task => task.Name == registration));

            // A count that is not a number starts the count again, so the next run stores "1".
            TaskSettings.SetStringValue(countKey, "many");
            await RunAsync(entryPoint);
            Assert.Equal("1", TaskSettings.GetStringValue(countKey));
        }
    }
}
