/*
 * Lists what can trigger a chapter load, from paging and contents to search, jumps and remote
 * positions; Unspecified is value 0 and so is the default.
 */
namespace Ralmetra.Viewer
{
    public enum ViewerChapterLoadSource
    {
        Unspecified,
        PreviousChapter,
        NextChapter,
        TableOfContents,
        PreviousChunk,
        NextChunk,
        AnchorHref,
        JumpToPercent,
        SearchResult,
        LoadEpub,
        JumpBack,
        RemotePosition
    }
}
