/*
 * A single set-only, nullable ready field of a payment-path status.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IOpenPaymentPathStatusData
{
    [JsonProperty("ready")]
    bool? Ready { set; }
}
