/*
 * Reads and toggles bookmarks for a text document and the audio version paired with it. Bookmarks
 * are stored through BookmarkManager, and each change is mirrored into the BOOKMARKS user-item
 * list. Init reads the EPUB table of contents into a chapter list with estimated page counts,
 * which AddOrRemoveBookmark uses to name bookmarks made while the artificial voice reads the text.
 * A bookmark that already exists at the current position is removed; otherwise a new one is added.
 * Lists come from UserItemSearch and merge in the recorded audio's bookmarks when an EPUB has real
 * narration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using Ralmetra.Activities;
using Ralmetra.Core.Audio;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.Common.Bookmarks;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Localization;
using Ralmetra.Model;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.SearchExtension.UserItems;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Utils.Book;
using Ralmetra.Reader.Utils.Db;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.Shared;
using Ralmetra.Core.Utils.Client.Extensions;

namespace Ralmetra.AudioServices
{
    internal class AndroidBookmarkRepository : IBookmarkRepository
    {
        private readonly IDialogService _dialogService;
        private readonly ILogService _logService;
        private long? _initializedDocumentId;
        /// <summary>
        /// Unit for page estimates: every 2048 bytes of chapter size, or of offset within a
        /// chapter, counts as one page.
        /// </summary>
        private const int BytesPerPage = 2048;
        private string Tag => GetType().Name;

        /// <summary>
        /// Chapter list from the last successful Init. It starts empty and keeps its old contents
        /// when reading the EPUB fails.
        /// </summary>
        private ICollection<ChapterBookmark> _chapters = new List<ChapterBookmark>();

        public AndroidBookmarkRepository(IDialogService dialogService, ILogService logService)
        {
            _dialogService = dialogService;
            _logService = logService;
        }

        public void Init(IVersionInfo document)
        {
            // An audio document has no EPUB table of contents to read, so a null or audio document
            // leaves the chapter list untouched.
            if (document == null || document.IsAudio) return;
            if (_initializedDocumentId.HasValue && document.DocumentId == _initializedDocumentId.Value) return;

            
            try
            {
                // The container is disposed as soon as the table of contents has been copied into
                // plain ChapterBookmark objects.
                using (var epubContainer = new Core.Epub.Reader.Container.EpubContainer(new Reader.Utils.Book.ReaderBook(document.VersionInfo as VersionInfo), PageEstimation.Consts))
                {
                    // Each chapter's page count is its size divided by BytesPerPage and rounded
                    // up, e.g. 5000 bytes gives 3 pages.
                    _chapters = epubContainer.GetToc().Select(c => new ChapterBookmark()
                    {
                        SpineIndex = c.SpineIndex,
                        Size = c.Size,
                        Title = c.Title,
                        PageCount = CalculatePageCount(c.Size)
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                // The failure is logged as a warning and not rethrown, so bookmarking still works
                // with whatever chapter list was there before.
                _logService.Warning(Tag, string.Format("Init - Unable to read epub chapters Exception:{0}", ex));
            }
        }

        public void AddOrRemoveBookmark(IVersionInfo document, EpubPosition documentPosition, IVersionInfo audio, AudioPosition audioPosition, string fileTitle)
        {
            // Init runs first so the chapter list refers to this document before any TTS bookmark
            // name is built from it.
            Init(document);

            // With the artificial voice the bookmark belongs to the text version; with recorded
            // audio it belongs to the audio version.
            VersionInfo verInfo = audio.IsArtificialVoice ? (VersionInfo)document.VersionInfo : (VersionInfo)audio.VersionInfo; 
            var bookmarkManager = new BookmarkManager(verInfo);
            bookmarkManager.LoadItems();
            var pos = new VersionInfo.EpubPosition();

            // For an EPUB target the text position is stored. For an audio target, the chapter
            // index holds the MP3 file index and the position holds the seconds offset.
            if (verInfo.ContentType == ContentType.EPUB)
            {
                pos.chapterIndex = documentPosition.chapterIndex;
                pos.position = documentPosition.position;
            }

            if (verInfo.ContentType == ContentType.AUDIO)
            {
                pos.chapterIndex = (short) audioPosition.Mp3FileIndex;
                pos.position = audioPosition.SecondsOffset;
            }

            // The query passes the same position as both bounds, so any bookmark it returns counts
            // as already present, and the call removes it instead of adding one.
            var result = bookmarkManager.GetBookmarks(pos, pos);
            if (result.Count > 0)
            {
                // The deletions are committed through the bookmark manager before each one is also
                // removed from the BOOKMARKS user-item list.
                bookmarkManager.DeleteBookmarks(result);
                bookmarkManager.Commit();
                foreach (var bookmark in result)
                {
                    Ralmetra.Reader.Utils.Db.UserItem.remove(NotesTab.BOOKMARKS, bookmark);
                }

                _dialogService.ShowToast(StringResources.BookmarkRemoved, 2000);
                return;
            }

            // The chapter index and the position are packed into one value, which becomes the new
            // bookmark's TextStart.
            var lastPos = VersionInfo.encodeLastPos(pos.chapterIndex, pos.position);
            var newBookmark = UserItemFactory.CreateBookmark(verInfo, Guid.NewGuid().ToString());
            newBookmark.TextStart = lastPos;
            if (audio.IsArtificialVoice)
            {
                newBookmark.Name = BuildBookmarkNameForTts(document, fileTitle, audioPosition, pos, bookmarkManager);
            }
            else
            {
                // The name uses the file title, or the document name when the title is null, plus
                // the offset as hh:mm:ss. For example, 3725 seconds gives 01:02:05.
                newBookmark.Name = bookmarkManager.GetUniqueName(fileTitle ?? document.DocumentName, TimeSpan.FromSeconds(audioPosition?.SecondsOffset ?? 0).ToString(@"hh\:mm\:ss"));
            }
            bookmarkManager.AddBookmark(newBookmark);
            bookmarkManager.Commit();
            Ralmetra.Reader.Utils.Db.UserItem.update(NotesTab.BOOKMARKS, newBookmark);
            _dialogService.ShowToast(StringResources.BookmarkAdded, 2000);
        }

        private string BuildBookmarkNameForTts(IVersionInfo document, string audioFileTitle, AudioPosition audioPosition, VersionInfo.EpubPosition epubPosition, BookmarkManager bookmarkManager)
        {
            // With no chapters, the TTS name falls back to the same title-and-time form used for
            // recorded audio.
            if (!_chapters.Any())
            {
                return bookmarkManager.GetUniqueName(audioFileTitle ?? document.DocumentName, TimeSpan.FromSeconds(audioPosition?.SecondsOffset ?? 0).ToString(@"hh\:mm\:ss"));
            }

            // When no chapter has the position's spine index, the first chapter stands in for it.
            var chapter = _chapters.FirstOrDefault(c => c.SpineIndex == epubPosition.chapterIndex);
            if (chapter == null)
            {
                chapter = _chapters.First();
            }

            int calculatedPage = 0;
            // The page number is the sum of the pages of every chapter with a smaller spine index,
            // plus the pages of the byte offset. For example, earlier chapters of 3 and 4 pages
            // with offset 2049 give 7 + 2 = 9.
            _chapters.Where(x => x.SpineIndex < chapter.SpineIndex).ForEach(c => calculatedPage += c.PageCount);
            calculatedPage += CalculatePageCount(epubPosition.position);
            // The chapter title is used with an empty time part, and the computed page number goes
            // into the unique name instead.
            return bookmarkManager.GetUniqueName(chapter?.Title ?? document.DocumentName, string.Empty, calculatedPage);
        }


        /// <summary>
        /// Rounds up, so any positive size counts as at least one page, and zero gives zero.
        /// </summary>
        private int CalculatePageCount(long size)
        {
            return (int)System.Math.Ceiling(size / (double)BytesPerPage);
        }

        /// <summary>
        /// Returns the text version's bookmarks. It adds the recorded audio's bookmarks only when
        /// the document is an EPUB and the audio is not the artificial voice.
        /// </summary>
        public IEnumerable<IBookmarkWrapper> GetBookmarksForDocument(IVersionInfo document, IVersionInfo audio)
        {
            var bookmarks = UserItemSearch.search(new UserItemSearchArgument
            {
                VersionFilter = document.VersionInfo as VersionInfo,
                Sort = UserItemSortOrder.POSITION_ASC,
                Type = UserItemType.BOOKMARK
            }).Cast<IBookmark>();

            var list = bookmarks.Select(bookmark => new BookmarkWrapper(bookmark)).ToList();

            if (audio != null && document.IsEpub && !audio.IsArtificialVoice)
            {
                var mp3Bookmarks = UserItemSearch.search(new UserItemSearchArgument
                {
                    VersionFilter = audio.VersionInfo as VersionInfo,
                    Sort = UserItemSortOrder.POSITION_ASC,
                    Type = UserItemType.BOOKMARK
                }).Cast<IBookmark>();

                var mp3List = mp3Bookmarks.Select(bookmark => new BookmarkWrapper(bookmark)).ToList();

                list.AddRange(mp3List);
            }

            // The combined list is sorted by creation date, newest first. The POSITION_ASC order from
            // each search does not survive this sort.
            return list.OrderByDescending(x => x.CreationDate);
        }

        /// <summary>
        /// Returns only the given version's bookmarks, in the POSITION_ASC order the search
        /// produced.
        /// </summary>
        public IEnumerable<IBookmarkWrapper> GetBookmarksForDocument(IVersionInfo document)
        {
            var bookmarks = UserItemSearch.search(new UserItemSearchArgument
            {
                VersionFilter = document.VersionInfo as VersionInfo,
                Sort = UserItemSortOrder.POSITION_ASC,
                Type = UserItemType.BOOKMARK
            }).Cast<IBookmark>();

            return bookmarks.Select(bookmark => new BookmarkWrapper(bookmark)).ToList();
        }

        public void Remove(IBookmarkWrapper bookmark)
        {
            // Removes the wrapped bookmark from the BOOKMARKS user-item list, cast to IBookmark.
            Ralmetra.Reader.Utils.Db.UserItem.remove(NotesTab.BOOKMARKS, bookmark.Bookmark as IBookmark);
        }
    }
}
