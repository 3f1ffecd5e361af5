using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ralmetra.Mobile.Sync.Extensions;

/// <summary>
/// Leaves the named properties (passwords) out when a packet is written to the log as JSON.
/// </summary>
public class IgnorePropertiesResolver : DefaultContractResolver
{
    private readonly HashSet<string> _ignoredProperties;

    public IgnorePropertiesResolver(IEnumerable<string> ignoredProperties)
    {
        _ignoredProperties = new HashSet<string>(ignoredProperties);
    }

    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        var property = base.CreateProperty(member, memberSerialization);
        if (_ignoredProperties.Contains(property.PropertyName))
        {
            property.ShouldSerialize = _ => false;
        }

        return property;
    }
}
