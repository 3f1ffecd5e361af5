/*
 * Set-only, nullable bookId and ready fields of a sample-open status.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IOpenSampleStatusData
{
    [JsonProperty("bookId")]
    long? BookId { set; }

    [JsonProperty("ready")]
    bool? Ready { set; }
}
