/*
 * Declares read access to an epub's metadata, title and author, plus a fallback that works out
 * title and author from a default retriever.
 */
using Ralmetra.Core.Epub;

namespace Ralmetra.Reader.Utils.Import
{
    public interface IFallbackMetaRetriever
    {
        string GetTitle(IMetadataRetriever defaultRetriever);
        string GetAuthor(IMetadataRetriever defaultRetriever);
    }

    public interface IMetadataRetriever
    {
        Metadata Meta { get; }
        bool HasMetadata { get; }
        string Title { get; }
        string Author { get; }
    }
}
