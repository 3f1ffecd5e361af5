/*
 * JSON of a header update that carries a title.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IProxyUpdatedHeaderData
{
    [JsonProperty("title")]
    string Title { get; }
}
