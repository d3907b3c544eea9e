/*
 * Reads the whole HTTP body as a string, then deserializes it into T with Newtonsoft.Json's
 * default settings.
 */
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace ComponentsCommon.Utility
{
    public static class HttpContentExtensions
    {
        public static async Task<T> ReadAsJsonAsync<T>(this HttpContent content)
        {
            string json = await content.ReadAsStringAsync();
            T value = JsonConvert.DeserializeObject<T>(json);
            return value;

        }
    }
}
