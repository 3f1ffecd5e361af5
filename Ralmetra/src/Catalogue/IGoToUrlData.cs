/*
 * Message shape with one set-only field, written as url in JSON.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IGoToUrlData
{
    [JsonProperty("url")]
    string Url { set; }
}
