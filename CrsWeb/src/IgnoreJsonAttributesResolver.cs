/*
 * Contract resolver that clears the Ignored flag the default Newtonsoft resolver sets, so members
 * marked [JsonIgnore] are still serialized and deserialized.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CrsWeb;

/// <summary>
/// Ignore all json attributes
/// </summary>
public class IgnoreJsonAttributesResolver : DefaultContractResolver
{
    protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
    {
        IList<JsonProperty> props = base.CreateProperties(type, memberSerialization);
        foreach (JsonProperty prop in props)
            prop.Ignored = false;

        return props;
    }
}
