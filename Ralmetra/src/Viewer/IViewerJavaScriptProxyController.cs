/*
 * Declares the commands the viewer issues to its JavaScript layer: jumps by anchor, file position,
 * percent or page, paging, word and quote highlighting, text alignment, viewer mode and touch
 * input. Every method returns void, so callers get no result back, and most carry a Try prefix.
 * The quote methods take the whole quote set together with the chapter's processed chunks. The
 * finish variants also name the local id of the single quote that was added, removed or updated.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Optional;
using Optional.Linq;
using Ralmetra.Epub.ProcessedContent;

namespace Ralmetra.Viewer
{
    public interface IViewerJavaScriptProxyController
    {
        void TryClearHighlightedWords();
        void TryClearSelection();
        void TryJumpToAnchor(string anchor);
        void TryJumpToFilePosition(int filePosition);
        void TryJumpToPercent(Percent percent);
        void NextPage();
        void PrevPage();
        /// <summary>
        /// Marks a run of words given by a start file position and a length.
        /// </summary>
        void TryHighlightWords(int filePosition, int length);
        /// <summary>
        /// Takes a page number and a flag that says whether to animate the change.
        /// </summary>
        void TrySetPage(int page, bool animated);
        /// <summary>
        /// Alignment and, on the next method, viewer mode are passed as plain int codes rather than
        /// enums.
        /// </summary>
        void SetTextAlignment(int textAlignment);
        void SetViewerMode(int viewerMode);
        void TouchEnd(double x, double y);
        void TouchMove(double x, double y);
        void TouchStart(double x, double y);
        void TryClearHighlightedQuotes();
        /// <summary>
        /// Takes the full quote collection and the chunk list, not just the quotes visible on the
        /// page.
        /// </summary>
        void TryHighlightQuotes(
            IReadOnlyCollection<IQuote> quotes,
            IReadOnlyList<ProcessedChapterChunk> chunks);
        void TryFinishQuoteAddition(
            Guid addedLocalId,
            IReadOnlyCollection<IQuote> quotes,
            IReadOnlyList<ProcessedChapterChunk> chunks);
        void TryFinishQuoteRemoval(
            Guid removedLocalId,
            IReadOnlyCollection<IQuote> quotes,
            IReadOnlyList<ProcessedChapterChunk> chunks);
        void TryFinishQuoteUpdate(
            Guid updatedLocalId,
            IReadOnlyCollection<IQuote> quotes,
            IReadOnlyList<ProcessedChapterChunk> chunks);
    }
}
