/*
 * JSON of a recommended-book request that carries only a url.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IOpenRecommendedBookData
{
    [JsonProperty("url")]
    string Url { get; }
}
