using System.Threading.Tasks;
using WinStore.Core.Configuration;
using WinStore.Helpers;
using WinStore.Instrumentation;
using WinStore.Network;

namespace WinStore.OemDiscovery
{
    /// <summary>
    /// Keeps the device maker's discovery values, such as the OEMID, fresh.
    /// </summary>
    public static class OemDiscoveryController
    {
        /// <summary>
        /// Refreshes the values now, fresh or not.
        /// </summary>
        public static Task RunAsync()
        {
            return StoreConfiguration.RefreshAsync(Nexus.Endpoint.OemDiscovery, true);
        }

        public static Task EnsureFreshnessAsync(bool forceRefresh = false)
        {
            return StoreConfiguration.RefreshAsync(Nexus.Endpoint.OemDiscovery, forceRefresh);
        }

        public static void EnsureDependencies(bool enableAsyncLogging)
        {
            Log.EnableAsyncLogging(enableAsyncLogging);
            TaskRegistrar.RegisterTaskIfNeeded("OemDiscoveryTask");
        }
    }
}
