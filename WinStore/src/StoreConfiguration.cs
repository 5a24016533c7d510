using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Windows.Storage;
using Windows.System.Profile;
using WinStore.Identity;
using WinStore.Instrumentation;
using WinStore.Network;

namespace WinStore.Core.Configuration
{
    /// <summary>
    /// The store's configuration: the values last refreshed from the discovery and configuration services into
    /// the "StoreConfiguration" settings container (null before), and this device's family and architecture.
    /// </summary>
    public static class StoreConfiguration
    {
        private static readonly TimeSpan FreshFor = TimeSpan.FromDays(1);

        public static string Moid => GetValue("MOID");
        public static string Oemid => GetValue("OEMID");
        public static string Scmid => GetValue("SCMID");
        public static string Hardware => GetValue("Hardware");
        public static string UpdateDownloadLimit => GetValue("UpdateDownloadLimit");
        public static string AppDownloadLimit => GetValue("AppDownloadLimit");
        public static string DeviceFamily => AnalyticsInfo.VersionInfo.DeviceFamily;
        public static string DeviceFamilyVersion => AnalyticsInfo.VersionInfo.DeviceFamilyVersion;
        public static string Architecture => RuntimeInformation.ProcessArchitecture.ToString();

        private static ApplicationDataContainer Container =>
            ApplicationData.Current.LocalSettings.CreateContainer("StoreConfiguration", ApplicationDataCreateDisposition.Always);

        private static string GetValue(string key)
        {
            object value;
            Container.Values.TryGetValue(key, out value);
            return value as string;
        }

        /// <summary>
        /// The refresh rule of the discovery and configuration controllers: unless forced, an endpoint refreshed
        /// within a day is fresh and not asked again; else the name/value pairs of its JSON object are stored.
        /// A failed refresh is logged, keeps the stored values and throws nothing, since the tasks await it from
        /// async void.
        /// </summary>
        internal static async Task RefreshAsync(Nexus.Endpoint endpoint, bool forceRefresh)
        {
            string refreshedKey = endpoint + "RefreshedUtc";
            object refreshed;
            if (!forceRefresh && Container.Values.TryGetValue(refreshedKey, out refreshed) && DateTime.UtcNow - (DateTime)refreshed < FreshFor)
            {
                Log.LogInformation("{0}: Fresh since {1:u}", endpoint, refreshed);
                return;
            }

            try
            {
                string url = await Nexus.CompleteUrlFromEndpoint(endpoint);
                HttpResponse response = await HttpRequest.GetUrlAsync(url,
                                                                      endpoint.ToString(),
                                                                      HttpRequest.AuthenticationBehavior.OfflineToken,
                                                                      AuthenticationPrompt.None,
                                                                      AuthenticationPolicy.Normal,
                                                                      AuthenticationDomain.Other);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    Log.LogWarning("{0}: Refresh failed, status {1}", endpoint, response.StatusCode);
                    return;
                }

                var values = new Dictionary<string, string>();
                foreach (JProperty pair in JObject.Parse(response.Body).Properties())
                {
                    values[pair.Name] = pair.Value.Type == JTokenType.String ? (string)pair.Value : pair.Value.ToString(Formatting.None);
                }
                foreach (var pair in values)
                {
                    Container.Values[pair.Key] = pair.Value;
                }
                Container.Values[refreshedKey] = DateTime.UtcNow;
                Log.LogInformation("{0}: Refreshed {1}", endpoint, string.Join(", ", values.Keys));
            }
            catch (Exception ex)
            {
                Log.LogExceptionCatch(ex, "{0}: Refresh failed", endpoint);
            }
        }
    }
}
