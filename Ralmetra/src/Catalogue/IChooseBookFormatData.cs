/*
 * JSON fields for choosing a book format: nullable ebook and audiobook ids, an optional cover URL,
 * the title, the author and a trash flag.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IChooseBookFormatData
{
    [JsonProperty("ebookId")]
    long? EbookId { get; }

    [JsonProperty("audiobookId")]
    long? AudiobookId { get; }

    [JsonProperty("coverUrl")]
    string? CoverUrl { get; }

    [JsonProperty("title")]
    string Title { get; }

    [JsonProperty("author")]
    string Author { get; }

    [JsonProperty("trash")]
    bool Trash { get; }
}
