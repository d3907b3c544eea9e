using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace ComponentsCommon.Extensions
{
    public static class HttpContentExtensions
    {
        /// <summary>
        /// Читает HttpResponseMessage.Content.ReadAsStringAsync и десериализует объект в указанный тип T. Если пусто -> возвращает null.
        /// </summary>
        public static async Task<T> ReadAsJsonAsync<T>(this HttpContent content)
        {
            var json = await content.ReadAsStringAsync();

            // The response status is not checked, so an error body is parsed as T too, and
            // malformed JSON throws.
            var value = JsonConvert.DeserializeObject<T>(json);
            return value;
        }
    }
}
