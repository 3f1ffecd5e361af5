/*
 * Declares bookmark and quote edits on a publication's text. Bookmarks can be toggled or checked
 * against a range. Adding a quote may yield no id, a quote can be replaced, and a fragment can be
 * marked removed by its local id.
 */
using System;
using Optional;
namespace Ralmetra.TextFragment
{
    public interface ITextFragmentService
    {
        bool ToggleBookmark(BookmarkDescription bookmarkDescription);
        bool IsAnyBookmarkInRange(EbookBookmarkDescription ebookBookmarkDescription);
        Option<Guid> AddQuote(IQuoteDescription description);
        bool ReplaceQuote(IQuoteDescription description);
        void MarkTextFragmentAsRemoved(Guid publicationId, Guid textFragmentLocalId);
    }
}
