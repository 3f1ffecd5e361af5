/*
 * Declares lookup of an ebook's chapter bookmarks by publication id.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Mobile.Common.Bookmarks;

namespace Ralmetra.TextFragment
{
    public interface IEbookChapterService
    {
        IEnumerable<ChapterBookmark> GetChapters(Guid publicationId);
    }
}
