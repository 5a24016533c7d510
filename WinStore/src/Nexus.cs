using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Windows.Storage;

namespace WinStore.Network
{
    /// <summary>
    /// Finds the URLs of the store's web services: each endpoint's path under the services root, which the
    /// "NexusRoot" local setting holds, with the market and locale as query values.
    /// </summary>
    public static class Nexus
    {
        public enum Endpoint
        {
            StorefrontLiveTilesV4Live,
            MODiscovery,
            OemDiscovery,
            Configuration,
            MOBilling,
        }

        private static readonly Dictionary<Endpoint, string> Paths = new Dictionary<Endpoint, string>
        {
            { Endpoint.StorefrontLiveTilesV4Live, "livetiles" },
            { Endpoint.MODiscovery, "modiscovery" },
            { Endpoint.OemDiscovery, "oemdiscovery" },
            { Endpoint.Configuration, "configuration" },
            { Endpoint.MOBilling, "mobilling" },
        };

        public static Task<string> CompleteUrlFromEndpoint(Endpoint endpoint)
        {
            object root;
            ApplicationData.Current.LocalSettings.Values.TryGetValue("NexusRoot", out root);
            string url = string.Format("{0}/{1}?market={2}&locale={3}",
                                       (root as string)?.TrimEnd('/'),
                                       Paths[endpoint],
                                       RegionInfo.CurrentRegion.TwoLetterISORegionName,
                                       CultureInfo.CurrentUICulture.Name);
            return Task.FromResult(url);
        }
    }
}
