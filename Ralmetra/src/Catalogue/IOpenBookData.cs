/*
 * JSON of an open-book request; bookId and isUnlimited are nullable, so either may be missing.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IOpenBookData
{
    [JsonProperty("bookId")]
    long? BookId { get; }

    [JsonProperty("isUnlimited")]
    bool? IsUnlimited { get; }
}
