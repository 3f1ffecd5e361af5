/*
 * JSON of a browser request: a url and an optional external flag.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IOpenBrowserData
{
    [JsonProperty("url")]
    string Url { get; }

    [JsonProperty("external")]
    bool? External { get; }
}
