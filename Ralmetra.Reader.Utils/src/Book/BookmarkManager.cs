/*
 * Keeps one book's bookmarks in memory, sorted by chapter and then position, with a parallel list
 * of their positions that is binary-searched to find a page's bookmarks. LoadItems must run first
 * to fill both lists. Add and delete change the lists at once but only record the bookmark in the
 * added or deleted map, and Commit later saves those maps. GetUniqueName builds display names that
 * differ from every loaded name and are cut to fit 128 characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.SearchExtension.UserItems;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Mobile.Localization;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Core.Epub;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;

namespace Ralmetra.Reader.Utils.Book
{
    /**
     * Handles annotations that are linked to epub.
     * 
     * Deleting and adding is delayed until commit is done. Because of this caller has to keep track of docment position.
     */

    public class BookmarkManager
    {
        private readonly VersionInfo book;
        private IComparer<IBookmark> bookmarkComparator;
        private IComparer<VersionInfo.EpubPosition> positionComparator;

        /// <summary>
        /// Null until LoadItems runs; only GetBookmarks checks this, so LoadItems must come first.
        /// </summary>
        private List<IBookmark> bookmarks;

        /// <summary>
        /// Sorted according to annoComparator
        /// </summary>
        public List<IBookmark> Bookmarks { get { return bookmarks; } }

        /// <summary>
        /// Holds bookmarks[i].Position at index i; every change to bookmarks edits or rebuilds this
        /// list in the same step, so an index found here can be used on bookmarks.
        /// </summary>
        private List<VersionInfo.EpubPosition> bookmarkPositions;

        /// <summary>
        /// Both maps are keyed by Guid and hold changes made since the last Commit.
        /// </summary>
        private Dictionary<string, IBookmark> added = new Dictionary<string, IBookmark>();
        private Dictionary<string, IBookmark> deleted = new Dictionary<string, IBookmark>();

        public BookmarkManager(VersionInfo issue)
        {
            if (issue == null)
            {
                throw new ArgumentNullException("issue");
            }

            book = issue;

            positionComparator = new PositionComparator();
            // The bookmark order wraps the position order, so the sorted list and the position
            // searches agree.
            bookmarkComparator = new TextItemPositionComparator(positionComparator);
        }

        public int LoadItems()
        {
            var userItems = UserItemSearch.search(new UserItemSearchArgument()
            {
                VersionFilter = book,
                Type = UserItemType.BOOKMARK,
            });
            this.bookmarks = userItems.Select(s => (IBookmark)s).ToList();

            // Sorting comes before copying positions so both lists share one order.
            this.bookmarks.Sort(this.bookmarkComparator);
            this.bookmarkPositions = this.bookmarks.Select(b => b.Position).ToList();

            return this.bookmarks.Count;
        }

        /// <summary>
        /// Gets bookmarks in page. Returned value includes bookmarks for which from &lt;= pos &lt;= to.
        /// </summary>
        /// <param name="from">Starting position inclusive</param>
        /// <param name="to">Ending position</param>
        /// <returns></returns>
        public List<IBookmark> GetBookmarks(VersionInfo.EpubPosition from, VersionInfo.EpubPosition to)
        {
            if (from == null)
            {
                throw new ArgumentNullException("from");
            }
            if (to == null)
            {
                throw new ArgumentNullException("to");
            }
            if (this.bookmarks == null)
            {
                throw new NotSupportedException("not initialized - have you invoked LoadItems?");
            }

            List<IBookmark> ret = new List<IBookmark>();
            // If every bookmark lies before from, or every one after to, a -1 ends the search with
            // an empty list. When no bookmark falls between the two, fromIdx exceeds toIdx and the
            // loop adds nothing. Example: positions (0,10),(1,5),(1,20) and range (1,0)..(1,10)
            // give fromIdx 1 and toIdx 1, so only the second bookmark is returned.
            int fromIdx = BinarySearch.BinarySearchFirstGreaterOrEqual(this.bookmarkPositions, from, this.positionComparator);
            if (fromIdx == -1)
            {
                return ret;
            }

            int toIdx = BinarySearch.BinarySearchLastLessOrEqual(this.bookmarkPositions, to, this.positionComparator);
            if (toIdx == -1)
            {
                return ret;
            }

            for (int i = fromIdx; i <= toIdx; i++)
            {
                ret.Add(this.bookmarks[i]);
            }
            return ret;
        }

        /// <summary>
        /// Adds new bookmark.
        /// Caller must persit bookmarks somewhere (which database, service request).
        /// </summary>
        /// <param name="bookmark">Bookmark to add.</param>
        public void AddBookmark(IBookmark bookmark)
        {
            if (bookmark == null)
            {
                throw new ArgumentNullException("bookmark");
            }

            // A guid that is already pending as an add is ignored.
            if (this.added.ContainsKey(bookmark.Guid))
            {
                return;
            }

            // Re-adding a bookmark that is pending deletion cancels the delete; it goes back into
            // the list and is saved normally by Commit.
            if (this.deleted.ContainsKey(bookmark.Guid))
            {
                this.deleted.Remove(bookmark.Guid);
            }

            this.bookmarks.Add(bookmark);
            this.bookmarks.Sort(this.bookmarkComparator);

            // The position list is rebuilt from the newly sorted bookmarks to keep the two lists
            // parallel.
            this.bookmarkPositions.Clear();
            this.bookmarkPositions.AddRange(this.bookmarks.Select(b => b.Position));

            this.added[bookmark.Guid] = bookmark;
        }

        /// <summary>
        /// Removes bookmark.
        /// Caller must persit bookmarks somewhere (which database, service request).
        /// </summary>
        /// <param name="guid"></param>
        public void DeleteBookmark(string guid)
        {
            if (guid == null)
            {
                throw new ArgumentNullException("guid");
            }

            if (this.deleted.ContainsKey(guid))
            {
                return;
            }

            // Linear search by guid; an unknown guid changes nothing.
            IBookmark annot = this.bookmarks.Where(b => b.Guid == guid).FirstOrDefault();

            if (annot != null)
            {
                DeleteBookmark(annot);
            }
        }


        public void DeleteBookmarks(IEnumerable<IBookmark> bookmarks)
        {
            // The lock is taken on the caller's collection. ToList takes a snapshot, so passing
            // Bookmarks itself works even though each delete removes from that list.
            lock (bookmarks)
            {
                foreach (var s in bookmarks.ToList())
                {   
                    DeleteBookmark(s);
                }
            }
        }

        /// <summary>
        /// Removes bookmark.
        /// Caller must persit bookmarks somewhere (which database, service request).
        /// </summary>
        /// <param name="bookmark">Bookmark to remove.</param>
        public void DeleteBookmark(IBookmark bookmark)
        {
            if (bookmark == null)
            {
                throw new ArgumentNullException("bookmark");
            }

            if (this.deleted.ContainsKey(bookmark.Guid))
            {
                return;
            }

            // Dropping a pending add does not stop the delete. The bookmark still goes into
            // deleted below, so Commit saves it with IsRemoved set.
            if (this.added.ContainsKey(bookmark.Guid))
            {
                this.added.Remove(bookmark.Guid);
            }

            // Starts at the last bookmark whose position is not after this one and walks back
            // through bookmarks at the same position. Ties compare equal, so only the guid tells
            // them apart.
            int pos = BinarySearch.BinarySearchLastLessOrEqual(this.bookmarkPositions, bookmark.Position, this.positionComparator);

            for (; pos >= 0; pos--)
            {
                // ostatni wyrzucony taki sam
                if (this.positionComparator.Compare(bookmark.Position, this.bookmarks[pos].Position) != 0)
                {
                    // A different position here means the bookmark is not in the list, and nothing
                    // is recorded.
                    return;
                }


                // ok! ten sam!
                if (this.bookmarks[pos].Guid == bookmark.Guid)
                {
                    break;
                }
            }

            // pos is -1 when the scan ran past the start without a guid match, or when no position
            // was found at all.
            if (pos != -1)
            {
                this.bookmarkPositions.RemoveAt(pos);
                this.bookmarks.RemoveAt(pos);

                this.deleted[bookmark.Guid] = bookmark;
            }
        }

        /// <summary>
        /// Names longer than this are shortened by GetUniqueName.
        /// </summary>
        private const int MaxBookMarkNameLength = 128;

        /// <summary>
        /// Generates unique bookmark name.
        /// Creates name formatted as [CHAPTER TITLE]+", "+[PAGE TRANSLATION]+" "+[PAGE NUMBER]+"("+[UNIQUE NUMBER]+")"
        /// ie.
        /// "[Rozdział 1], Strona 1 1(1)"
        /// </summary>
        /// <param name="chapterTitle"></param>
        /// <param name="pageTranslation">Page translation i.e. "Page" for english or "Strona" for polish.</param>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        public string GetUniqueName(string chapterTitle, string pageTranslation, int? pageNumber = null)
        {
            // The title is followed by ", " and the page word when that is non-empty, then by " "
            // and the number when one is given.
            string defaultName = chapterTitle;

            if (!String.IsNullOrEmpty(pageTranslation))
            {
                defaultName += ", " + pageTranslation;
            }

            if (pageNumber != null)
            {
                defaultName += " " + pageNumber;
            }

            string uniqueName = this.MakeSureResultIsUnique(defaultName);

            if (uniqueName.Length > MaxBookMarkNameLength)
            {
                // The title loses the overflow plus 7 characters and gains "...". Example: a
                // 140-character unique name with a 100-character title gives diff 12, so the title
                // keeps 81 characters plus "...", 16 fewer overall. A title no longer than diff +
                // 7 throws instead.
                int diff = uniqueName.Length - MaxBookMarkNameLength;
                int chapterTitleLengthh = chapterTitle.Length;

                if(chapterTitleLengthh > diff + 3 + 4) {

                    chapterTitle = chapterTitle.Substring(0, chapterTitleLengthh - diff - 3 - 4) + "...";
                }
                else {
                    throw new InvalidOperationException("book mark name cannot be created");
                }

                // The rebuilt name always has the ", " and " " separators and is made unique
                // again.
                defaultName = chapterTitle + ", " + pageTranslation + " " + pageNumber;
                return this.MakeSureResultIsUnique(defaultName);
            }

            return uniqueName;
        }

        /// <summary>
        /// Appends "(1)", "(2)" and so on to the base name until no loaded bookmark has exactly
        /// that name. Example: with "Ch 1, Page 3" and "Ch 1, Page 3(1)" both taken, the result is
        /// "Ch 1, Page 3(2)".
        /// </summary>
        private string MakeSureResultIsUnique(string defaultName)
        {
            string result = defaultName;
            int i = 0;

            while (this.bookmarks.Where(b => b.Name == result).Any())
            {
                i++;
                result = defaultName + "(" + i + ")";
            }
            return result;
        }

        /// <summary>
        /// Saves pending adds, then marks pending deletes removed and saves them. The maps are
        /// cleared only after every save returns, so an exception leaves them pending.
        /// </summary>
        public void Commit()
        {
            foreach (var it in this.added)
            {
                it.Value.save();
            }
            foreach (var it in this.deleted)
            {
                it.Value.IsRemoved = true;
                it.Value.save();
            }

            this.deleted.Clear();
            this.added.Clear();
        }
    }

    /// <summary>
    /// Orders bookmarks by position alone, so bookmarks at the same position compare equal and may
    /// end up in any order among themselves.
    /// </summary>
    public class TextItemPositionComparator : IComparer<IBookmark>
    {
        private IComparer<VersionInfo.EpubPosition> positionComparator;

        public TextItemPositionComparator(IComparer<VersionInfo.EpubPosition> posComparator)
        {
            this.positionComparator = posComparator;
        }

        public int Compare(IBookmark x, IBookmark y)
        {
            return this.positionComparator.Compare(x.Position, y.Position);
        }
    }

    /// <summary>
    /// Orders by chapter index first, then by position within the chapter; for example, chapter 1
    /// at 500 comes before chapter 2 at 3.
    /// </summary>
    public class PositionComparator : IComparer<VersionInfo.EpubPosition>
    {
        public int Compare(VersionInfo.EpubPosition x, VersionInfo.EpubPosition y)
        {
            if (x.chapterIndex != y.chapterIndex)
            {
                return x.chapterIndex.CompareTo(y.chapterIndex);
            }

            return x.position.CompareTo(y.position);
        }
    }
}
