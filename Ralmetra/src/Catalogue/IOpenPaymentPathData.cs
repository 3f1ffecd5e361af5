/*
 * JSON of a payment-path request: url, title and an optional loginRequest flag.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IOpenPaymentPathData
{
    [JsonProperty("url")]
    string Url { get; }

    [JsonProperty("loginRequest")]
    bool? LoginRequest { get; }

    [JsonProperty("title")]
    string Title { get; }
}
