/*
 * Fetches a payment instrument's billing token from the operator's billing service and stores it
 * under the PIID in the "MOBilling" local settings container. The request is skipped when a token
 * is already stored for that PIID. The URL is the MOBilling endpoint from Nexus, with the PIID and
 * the stored MOID appended as escaped query values. Only a 200 answer stores its body. Other
 * statuses and thrown failures are logged and leave no entry, so a later call asks again.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Windows.Storage;
using WinStore.Core.Configuration;
using WinStore.Identity;
using WinStore.Instrumentation;
using WinStore.Network;

namespace WinStore.MOBilling
{
    /// <summary>
    /// Asks the operator's billing service for a payment instrument's token, and keeps it in the "MOBilling"
    /// settings container.
    /// </summary>
    public static class BillingToken
    {
        public static async Task SendRequestIfNeededAsync(string piid)
        {
            if (string.IsNullOrEmpty(piid))
            {
                Log.LogInformation("MOBilling: No PIID, nothing to send");
                return;
            }

            ApplicationDataContainer tokens = ApplicationData.Current.LocalSettings.CreateContainer("MOBilling", ApplicationDataCreateDisposition.Always);
            // Any stored value stops the request, including an empty body that was kept from an
            // earlier 200 answer.
            if (tokens.Values.ContainsKey(piid))
            {
                Log.LogInformation("MOBilling: Token for {0} is kept", piid);
                return;
            }

            try
            {
                // Before MODiscovery has stored a MOID, it is null and goes out as an empty moid
                // value.
                string url = await Nexus.CompleteUrlFromEndpoint(Nexus.Endpoint.MOBilling)
                    + "&piid=" + Uri.EscapeDataString(piid)
                    + "&moid=" + Uri.EscapeDataString(StoreConfiguration.Moid ?? string.Empty);
                HttpResponse response = await HttpRequest.GetUrlAsync(url,
                                                                      "MOBilling",
                                                                      HttpRequest.AuthenticationBehavior.OfflineToken,
                                                                      AuthenticationPrompt.None,
                                                                      AuthenticationPolicy.Normal,
                                                                      AuthenticationDomain.Other);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    tokens.Values[piid] = response.Body;
                    Log.LogInformation("MOBilling: Token for {0} kept", piid);
                }
                else
                {
                    Log.LogWarning("MOBilling: Request for {0} refused, status {1}", piid, response.StatusCode);
                }
            }
            catch (Exception ex)
            {
                // Every exception stops here, so callers awaiting this method never see a failure.
                Log.LogExceptionCatch(ex, "MOBilling: Request for {0} failed", piid);
            }
        }
    }
}
