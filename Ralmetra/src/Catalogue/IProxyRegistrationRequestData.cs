/*
 * JSON of a registration request that carries a redirectUrl.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IProxyRegistrationRequestData
{
    [JsonProperty("redirectUrl")]
    string RedirectUrl { get; }
}
