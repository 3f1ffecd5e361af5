/*
 * JSON of a sample request: a nullable book id, title, url, an optional playback cover URL and
 * nullable ebook and audiobook flags.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IOpenSampleData
{
    [JsonProperty("bookId")]
    long? BookId { get; }

    [JsonProperty("title")]
    string Title { get; }

    [JsonProperty("ebook")]
    bool? Ebook { get; }

    [JsonProperty("audiobook")]
    bool? Audiobook { get; }

    [JsonProperty("url")]
    string Url { get; }

    [JsonProperty("playbackCoverUrl")]
    string? PlaybackCoverUrl { get; }
}
