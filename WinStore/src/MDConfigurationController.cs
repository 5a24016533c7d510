using System.Threading.Tasks;
using WinStore.Core.Configuration;
using WinStore.Network;

namespace WinStore.ConfigService
{
    /// <summary>
    /// Keeps the store's configuration values, such as the download limits, fresh.
    /// </summary>
    public static class MDConfigurationController
    {
        public static Task EnsureFreshnessAsync()
        {
            return StoreConfiguration.RefreshAsync(Nexus.Endpoint.Configuration, false);
        }
    }
}
