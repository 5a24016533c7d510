using System.Threading.Tasks;
using WinStore.Core.Configuration;
using WinStore.Helpers;
using WinStore.Instrumentation;
using WinStore.Network;

namespace WinStore.MODiscovery
{
    /// <summary>
    /// Keeps the mobile operator's discovery values, such as the MOID, fresh.
    /// </summary>
    public static class MODiscoveryController
    {
        public static Task EnsureFreshnessAsync(bool forceRefresh)
        {
            return StoreConfiguration.RefreshAsync(Nexus.Endpoint.MODiscovery, forceRefresh);
        }

        /// <summary>
        /// Registers the tasks that refresh the operator's values: on a schedule and when the SIM's PIN lock
        /// state changes.
        /// </summary>
        public static void EnsureDependencies(bool enableAsyncLogging)
        {
            Log.EnableAsyncLogging(enableAsyncLogging);
            TaskRegistrar.RegisterTaskIfNeeded("MODiscoveryTask2");
            TaskRegistrar.RegisterTaskIfNeeded("UICCPinLockStateChangeTask");
        }
    }
}
