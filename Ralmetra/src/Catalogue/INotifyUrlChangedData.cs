/*
 * JSON of a URL-changed message: the url and an optional store flag.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface INotifyUrlChangedData
{
    [JsonProperty("url")]
    string Url { get; }

    [JsonProperty("store")]
    bool? Store { get; }
}
