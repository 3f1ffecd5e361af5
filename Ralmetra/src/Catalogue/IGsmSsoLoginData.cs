/*
 * JSON fields domain, login, token and backUrl of a sign-in message, all read-only strings.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IGsmSsoLoginData
{
    [JsonProperty("domain")]
    string Domain { get; }

    [JsonProperty("login")]
    string Login { get; }

    [JsonProperty("token")]
    string Token { get; }

    [JsonProperty("backUrl")]
    string BackUrl { get; }
}
