/*
 * Declares how bookmarks are stored and read back per document version, plus the read-only view of
 * one stored bookmark. A bookmark is toggled by one call rather than added and deleted separately,
 * and each call carries both a text position and an audio position. Listing can be narrowed to a
 * document alone or to a document paired with its audio version.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Audio;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Common.Reporting;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Mobile.Common.Bookmarks
{
    public interface IBookmarkRepository 
    {
        void Init(IVersionInfo document);
        void AddOrRemoveBookmark(IVersionInfo document, EpubPosition documentPosition, IVersionInfo audio, AudioPosition audioPosition, string fileTitle);
        IEnumerable<IBookmarkWrapper> GetBookmarksForDocument(IVersionInfo document, IVersionInfo audio);
        IEnumerable<IBookmarkWrapper> GetBookmarksForDocument(IVersionInfo document);
        void Remove(IBookmarkWrapper bookmark);
    }

    public interface IBookmarkWrapper
    {
        /// <summary>
        /// The only member with a setter; every other bookmark property is read-only.
        /// </summary>
        long TextLength
        {
            get;
            set;
        }

        long Id
        {
            get;
        }

        object Bookmark
        {
            get;
        }

        string Name
        {
            get;
        }

        DateTime CreationDate
        {
            get;
        }

        short ChapterIndex
        {
            get;
        }

        int Position
        {
            get;
        }

        long DocumentId
        {
            get;
        }
    }
}
