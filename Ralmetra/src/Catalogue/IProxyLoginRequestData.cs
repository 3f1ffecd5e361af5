/*
 * JSON of a login request that carries a redirectUrl.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IProxyLoginRequestData
{
    [JsonProperty("redirectUrl")]
    string RedirectUrl { get; }
}
