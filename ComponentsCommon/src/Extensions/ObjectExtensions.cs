/*
 * Flattens any object into a dictionary from JSON path to string value. Objects that are not
 * tokens are converted to a JObject first, containers are walked recursively and their results
 * merged, and each non-null leaf becomes one entry. For example, {A:{B:1},C:["x"]} gives "A.B"="1"
 * and "C[0]"="x".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ComponentsCommon.Extensions;

public static class ObjectExtensions
{
  public static IDictionary<string, string>? ToKeyValue(this object? metaToken)
  {
    if (metaToken == null)
    {
      return null;
    }
    JsonSerializer s = new()
    {
      ReferenceLoopHandling = ReferenceLoopHandling.Ignore
    };
    // Non-token input is serialized once, with reference loops ignored, and the result goes
    // through the token path.
    if (metaToken is not JToken token)
    {
      return ToKeyValue(JObject.FromObject(metaToken, s));
    }

    if (token.HasValues)
    {
      var contentData = new Dictionary<string, string>();
      foreach (var child in token.Children().ToList())
      {
        var childContent = child.ToKeyValue();
        if (childContent != null)
        {
          // ToDictionary throws if two children yield the same path.
          contentData = contentData.Concat(childContent)
            .ToDictionary(k => k.Key, v => v.Value);
        }
      }

      return contentData;
    }

    var jValue = token as JValue;
    // Null leaves and empty containers return null, so the parent drops them.
    if (jValue?.Value == null)
    {
      return null;
    }

    // Dates use the round-trip "o" format; other values use invariant culture.
    var value = jValue.Type == JTokenType.Date ? jValue.ToString("o", CultureInfo.InvariantCulture) : jValue.ToString(CultureInfo.InvariantCulture);

    return new Dictionary<string, string> { { token.Path, value } };

  }
}
