/*
 * Runs Json.NET deserialization on a thread-pool task, so callers can await it.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace WinStore.Helpers
{
    public static class JsonHelper
    {
        public static Task<T> DeserializeObjectAsync<T>(string json)
        {
            return Task.Run(() => JsonConvert.DeserializeObject<T>(json));
        }
    }
}
