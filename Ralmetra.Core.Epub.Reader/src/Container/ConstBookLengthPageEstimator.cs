using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Core.Epub.Reader.Container
{
    /// <summary>
    /// Class that estimates number of pages using constant book length
    /// </summary>
    public class ConstBookLengthPageEstimator : IPageCountEstimator, IDisposable
    {
        /// <summary>
        /// Describes page size in bytes
        /// </summary>
        protected const int BytesPerPage = 2048;

        /// <summary>
        /// Chapters of the book without anchor children
        /// </summary>
        protected readonly IChapter[] _chapters;

        /// <summary>
        /// One entry per non-anchor chapter, in the same order as _chapters, so index i in both
        /// refers to the same chapter.
        /// </summary>
        protected readonly List<ChapterPageInfo> _chaptersPageInfo;

        /// <summary>
        /// Keyed by ZipPath; if two chapters share a ZipPath, the later one overwrites the earlier
        /// entry.
        /// </summary>
        protected readonly Dictionary<string, ChapterPageInfo> _chaptersMap;

        /// <summary>
        /// Total page count in this book
        /// </summary>
        protected int _totalPageCount;

        protected long _totalSize;

        /// <summary>
        /// Anchor children are dropped, but capacities are sized from the full input length.
        /// </summary>
        internal ConstBookLengthPageEstimator(IChapter[] chapters)
        {
            // slice chapters to the flat array
            _chapters = chapters.Where(c => !c.IsAnchorChild).ToArray();

            _chaptersPageInfo = new List<ChapterPageInfo>(chapters.Length);
            _chaptersMap = new Dictionary<string, ChapterPageInfo>(chapters.Length);

            Initialize();
        }

        /// <summary>
        /// Depth-first search that returns true when c is the chapter itself or any of its
        /// descendants.
        /// </summary>
        protected bool ChapterContains(IChapter chapter, IChapter c)
        {
            if (chapter.Equals(c))
                return true;

            foreach (var child in chapter.GetChildren())
            {
                if (ChapterContains(child, c))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Scans from the last chapter backwards, so the last top-level chapter containing c wins;
        /// returns null when none contains it.
        /// </summary>
        protected IChapter GetChapterContains(IChapter c)
        {
            for (int i = _chapters.Length - 1; i >= 0; --i)
            {
                if (ChapterContains(_chapters[i], c))
                    return _chapters[i];
            }

            return null;
        }

        /// <summary>
        /// Accepts a nested chapter and returns the info of the top-level chapter that contains it;
        /// CheckChapter still requires c's own ZipPath to be in the map.
        /// </summary>
        public ChapterPageInfo GetChapterPageInfo(IChapter chapter)
        {
            CheckChapter(chapter);

            var parent = GetChapterContains(chapter);
            var index = Array.IndexOf(_chapters, parent);

            return _chaptersPageInfo[index];
        }

        /// <summary>
        /// Rebuilds all page info from chapter sizes; page numbers start at 1. Example: sizes 5000
        /// and 1000 give 3 and 1 pages, StartPage 1 and 4, total 4.
        /// </summary>
        protected void Initialize()
        {
            // Reset values
            var lastPage = 1;
            _totalPageCount = 0;
            _totalSize = 0;
            _chaptersPageInfo.Clear();
            _chaptersMap.Clear();

            // Iterate over all chapters
            for (int i = 0; i < _chapters.Length; ++i)
            {
                var pageCount = EstimatePageCount(_chapters[i]);

                var pageInfo = new ChapterPageInfo
                {
                    Chapter = _chapters[i],
                    StartPage = lastPage,
                    PageCount = pageCount
                };

                lastPage += pageCount;
                _totalPageCount += pageCount;
                _totalSize += _chapters[i].Size;

                _chaptersPageInfo.Add(pageInfo);
            }

            // Fill start positions of each chapter and map them to chapters
            long lastSize = 0;
            // Percents are fractions of 0..1 by byte size, rounded to 5 places. Example: sizes
            // 5000 and 1000 (total 6000) give chapter one 0..0.83333 and chapter two 0.83334..1.
            var lastPercent = 0d;
            for (int i = 0; i < _chaptersPageInfo.Count; ++i)
            {
                lastSize += _chapters[i].Size;
                var info = _chaptersPageInfo[i];
                info.StartPagePercent = lastPercent;
                info.LastPagePercent = Math.Round((double)lastSize / _totalSize, 5);
                // The map is filled only here, after the page list, so CheckChapter rejects every
                // chapter until Initialize has run.
                _chaptersMap[info.Chapter.ZipPath] = info;
                // + 0.00001 because 0.999999 is always less then 1 
                lastPercent = info.LastPagePercent + 0.00001;
            }

            FireEstimationChanged();
        }

        protected void FireEstimationChanged()
        {
            OnEstimationChanged?.Invoke(_totalPageCount);
        }

        /// <summary>
        /// Rounds up, so any non-empty chapter gets at least one page. A size of 0 gives 0 pages,
        /// making LastPage = StartPage - 1, so no page number falls inside that chapter.
        /// </summary>
        protected int EstimatePageCount(IChapter chapter)
        {
            return (int)Math.Ceiling(chapter.Size / (double)BytesPerPage);
        }

        /// <summary>
        /// No-op: this estimator's numbers depend only on chapter sizes, which do not change while
        /// reading.
        /// </summary>
        public void UpdateEstimation(IChapter changed)
        {
        }

        /// <summary>
        /// No-op for the same reason; configuration changes do not affect a size-based estimate.
        /// </summary>
        public void Reset(ConfigChangedEventArgs args)
        {
        }

        #region IPageCountEstimator Members

        /// <summary>
        /// Number of all pages
        /// </summary>
        public int TotalPages => _totalPageCount;

        private void CheckChapter(IChapter c)
        {
            if (c == null)
                throw new ArgumentNullException("Given chapter is NULL");
            if (!_chaptersMap.ContainsKey(c.ZipPath))
                throw new ArgumentException("Given chapter not found");
        }

        /// <summary>
        /// Count of pages for the given chapter
        /// </summary>
        public int GetChapterPages(IChapter c)
        {
            CheckChapter(c);

            return _chaptersMap[c.ZipPath].PageCount;
        }

        /// <summary>
        /// Get start page for the given chapter
        /// </summary>
        public int GetChapterStartPage(IChapter c)
        {
            CheckChapter(c);

            return _chaptersMap[c.ZipPath].StartPage;
        }

        /// <summary>
        /// Used as the fallback for out-of-range lookups; it throws if there are no chapters. The
        /// position is the last page number times BytesPerPage.
        /// </summary>
        protected EpubPosition GetLastPage()
        {
            return new EpubPosition()
            {
                chapterIndex = (short)(_chapters.Length - 1),
                position = (_chaptersPageInfo[_chaptersPageInfo.Count - 1].LastPage * BytesPerPage)
            };
        }

        protected IChapter GetLastChapter()
        {
            if (_chapters.Length == 0)
                return null;

            return _chapters[_chapters.Length - 1];
        }

        /// <summary>
        /// Get position for the given page
        /// </summary>
        public EpubPosition GetPositionForPage(int page)
        {
            // Get chapter by page
            var chapter = _chaptersPageInfo.FirstOrDefault(c => c.StartPage <= page && c.LastPage >= page);
            if (chapter == null)
                return GetLastPage();
            var index = (short)_chaptersPageInfo.IndexOf(chapter);

            // Get offset in the chapter by page
            var offsetInChapter = (page - chapter.StartPage) * BytesPerPage;

            return new EpubPosition() { chapterIndex = index, position = offsetInChapter };
        }

        /// <summary>
        /// Get position for the given percent
        /// </summary>
        public EpubPosition GetPositionForPercent(double percent)
        {
            // Callers pass 0..100; the stored percents are fractions.
            double nPercent = percent / 100;

            // Get chapter by percent
            var chapter = _chaptersPageInfo.FirstOrDefault(c => c.StartPagePercent <= nPercent && c.LastPagePercent >= nPercent);
            if (chapter == null)
                return GetLastPage();
            var index = (short)_chaptersPageInfo.IndexOf(chapter);

            // Get offset in the chapter by percent
            double locPerc = ((double)percent / 100) - chapter.StartPagePercent;
            double chapPerc = chapter.LastPagePercent - chapter.StartPagePercent;
            // Example: a chapter spanning 0.5..0.75 with 4 pages, at percent 60: 0.1 / 0.25 = 0.4,
            // and 0.4 * 4 * 2048 = 3276.
            var offsetInChapter = (int)(((locPerc / chapPerc) * chapter.PageCount) * BytesPerPage);

            return new EpubPosition() { chapterIndex = index, position = offsetInChapter };
        }

        /// <summary>
        /// Get chapter for the given page
        /// </summary>
        public IChapter GetChapterForPage(int page)
        {
            var chapter = _chaptersPageInfo.FirstOrDefault(c => c.StartPage <= page && c.LastPage >= page);
            if (chapter != null)
                return _chapters[_chaptersPageInfo.IndexOf(chapter)];
            return GetLastChapter();
        }

        /// <summary>
        /// Get chapter for the given percent
        /// </summary>
        public IChapter GetChapterForPercent(double percent)
        {
            double nPercent = percent / 100;

            var chapter = _chaptersPageInfo.FirstOrDefault(c => c.StartPagePercent <= nPercent && c.LastPagePercent >= nPercent);
            if (chapter != null)
                return _chapters[_chaptersPageInfo.IndexOf(chapter)];
            return GetLastChapter();
        }

        /// <summary>
        /// Get percent for the given chapter and position in that chapter
        /// </summary>
        public int GetPercentForPosition(IChapter c, int offsetInChapter)
        {
            CheckChapter(c);

            // STEP1: get page info for this chapter
            var chInfo = GetChapterPageInfo(c);

            // STEP2: Calculate how many percent of the book is occupied by this chapter
            var chapPercent = chInfo.LastPagePercent - chInfo.StartPagePercent;

            // STEP3: Calculate percent for offsetInChapter
            return (int)Math.Round((chInfo.StartPagePercent + chapPercent * (offsetInChapter / (double)c.Size)) * 100);
        }

        public event Action<int> OnEstimationChanged;

        /// <summary>
        /// Drops all subscribers so that they are not held by this instance.
        /// </summary>
        public void Dispose()
        {
            OnEstimationChanged = null;
        }

        #endregion

        public class ChapterPageInfo
        {
            /// <summary>
            /// Chapter to which page info belongs
            /// </summary>
            public IChapter Chapter { get; internal set; }

            /// <summary>
            /// Start page for the chapter
            /// </summary>
            public int StartPage { get; internal set; }

            /// <summary>
            /// Count of pages for the chapter
            /// </summary>
            public int PageCount { get; internal set; }

            /// <summary>
            /// Start percent when this chapter begins.
            /// </summary>
            public double StartPagePercent { get; internal set; }

            /// <summary>
            /// Last percent for this chapter
            /// </summary>
            public double LastPagePercent { get; internal set; }

            /// <summary>
            /// Last page of this chapter
            /// </summary>
            public int LastPage => StartPage + PageCount - 1;
        }
    }
}
