/*
 * Set-only, nullable bookId and ready fields of an open-book status.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IOpenBookStatusData
{
    [JsonProperty("bookId")]
    long? BookId { set; }

    [JsonProperty("ready")]
    bool? Ready { set; }
}
