/*
 * A single set-only, nullable ready field of a shelf-open status.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IOpenShelfStatusData
{
    [JsonProperty("ready")]
    bool? Ready { set; }
}
