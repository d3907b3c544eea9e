/*
 * Flattens an object into a dictionary that maps JSON paths to string values. Inputs that are not
 * JTokens are first converted with JObject.FromObject, ignoring reference loops. The method then
 * recurses through child tokens and keeps only leaf values that are not null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace ComponentsCommon.Utility
{
    public static class ObjectExtensions
    {
        public static IDictionary<string, string> ToKeyValue(this object metaToken)
        {
            if (metaToken == null)
            {
                return null;
            }

            JsonSerializer jsonSerializer = new JsonSerializer { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

            JToken token = metaToken as JToken;
            if (token == null)
            {
                // The JObject is a JToken, so the recursive call goes down the token path below.
                return ToKeyValue(JObject.FromObject(metaToken, jsonSerializer));
            }

            // Containers merge their children's maps. Example: {a:{b:1}, c:[true]} gives "a.b"="1"
            // and "c[0]"="True". An empty object or array has no values and falls through to
            // return null, not an empty dictionary.
            if (token.HasValues)
            {
                var contentData = new Dictionary<string, string>();
                foreach (var child in token.Children().ToList())
                {
                    var childContent = child.ToKeyValue();
                    if (childContent != null)
                    {
                        contentData = contentData.Concat(childContent)
                            .ToDictionary(k => k.Key, v => v.Value);
                    }
                }

                return contentData;
            }

            var jValue = token as JValue;
            if (jValue?.Value == null)
            {
                return null;
            }

            // Dates use the round-trip "o" format and all other values use invariant-culture text,
            // so the output does not depend on the current culture.
            var value = jValue?.Type == JTokenType.Date ?
                jValue?.ToString("o", System.Globalization.CultureInfo.InvariantCulture) :
                jValue?.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // token.Path is the key, so nested members produce dotted and indexed keys.
            return new Dictionary<string, string> { { token.Path, value } };
        }
    }
}
