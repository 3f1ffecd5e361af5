/*
 * A single set-only, nullable ready field of an open-catalogue status.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IOpenCatalogueStatusData
{
    [JsonProperty("ready")]
    bool? Ready { set; }
}
