using System.Net.Http;
using System.Threading.Tasks;
using WinStore.Identity;
using WinStore.Instrumentation;

namespace WinStore.Network
{
    /// <summary>
    /// Sends the program's requests to the store's web services. A network failure throws.
    /// </summary>
    public static class HttpRequest
    {
        public enum AuthenticationBehavior
        {
            OfflineToken,
        }

        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// No account is signed in here, so no token is sent, whatever the authentication values ask for.
        /// </summary>
        public static async Task<HttpResponse> GetUrlAsync(string url,
                                                           string requestName,
                                                           AuthenticationBehavior authenticationBehavior,
                                                           AuthenticationPrompt prompt,
                                                           AuthenticationPolicy policy,
                                                           AuthenticationDomain domain)
        {
            Log.LogInformation("{0}: GET {1}", requestName, url);
            using (HttpResponseMessage message = await Client.GetAsync(url))
            {
                return new HttpResponse(message.StatusCode, await message.Content.ReadAsStringAsync());
            }
        }
    }
}
