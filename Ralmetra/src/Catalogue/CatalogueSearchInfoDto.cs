/*
 * Catalogue search settings read from JSON; a missing or null field stays null.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal class CatalogueSearchInfoDto
{
    [JsonProperty("enabled")]
    public bool? Enabled { get; set; }

    [JsonProperty("text")]
    public string? Text { get; set; }
}
