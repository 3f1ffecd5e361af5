/*
 * Readable, nullable ready flag of a login-request status, unlike the set-only status shapes.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IProxyLoginRequestStatusData
{
    [JsonProperty("ready")]
    bool? Ready { get; }
}
