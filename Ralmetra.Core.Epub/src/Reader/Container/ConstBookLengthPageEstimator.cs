/*
 * Builds a fixed page layout from file sizes alone. Each chapter that is not an anchor child gets
 * ceil(size/2048) pages, numbered on from page 1. Each chapter also gets a fraction of the total
 * byte size as its percent range. Lookups by page or percent scan these ranges and turn the result
 * into a byte position at 2048 bytes per page. UpdateEstimation and Reset do nothing, so the
 * layout never changes after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Epub.Reader.Model;

namespace Ralmetra.Core.Epub.Reader.Container
{
    public class ConstBookLengthPageEstimator:IPageCountEstimator, IDisposable
    {
        #region Fields

        protected readonly Chapter[] _chapters;
        protected readonly List<ChapterPageInfo> _chaptersPageInfo;
        /// <summary>
        /// Keyed by ZipPath and used by CheckChapter to test whether a chapter belongs to this
        /// book.
        /// </summary>
        protected readonly Dictionary<string, ChapterPageInfo> _chaptersMap;
        protected int _totalPageCount;
        protected long _totalSize;

        #endregion

        public event Action<int> OnEstimationChanged;

        /// <summary>
        /// Page ranges are inclusive; for example, StartPage 5 with PageCount 3 gives LastPage 7.
        /// </summary>
        public class ChapterPageInfo
        {
            public Chapter Chapter { get; internal set; }
            public int StartPage { get; internal set; }
            public int PageCount { get; internal set; }
            public double StartPagePercent { get; internal set; }
            public double LastPagePercent { get; internal set; }
            public int LastPage
            {
                get { return StartPage + PageCount - 1; }
            }
        }

        #region Ctr

        internal ConstBookLengthPageEstimator(Chapter[] chapters)
        {
            // Anchor children are left out, so pages and percents are counted only for top-level
            // chapter files.
            _chapters = chapters.Where(c => c.IsAnchorChild == false).ToArray();
            _chaptersPageInfo = new List<ChapterPageInfo>(chapters.Length);
            _chaptersMap = new Dictionary<string, ChapterPageInfo>(chapters.Length);
            Initialize();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Depth-first search of the chapter's subtree, using Equals (ZipPath plus Anchor).
        /// </summary>
        protected bool ChapterContains(Chapter chapter,Chapter c)
        {
            if (chapter.Equals(c))
            {
                return true;
            }
            foreach (var ch in chapter.GetChildren())
            {
                if (ChapterContains(ch,c))
                    return true;
            }
            return false;
        }

        protected Chapter GetChapterContains(Chapter c)
        {
            // Scans from the last chapter to the first and returns the first top-level chapter
            // whose subtree contains c.
            for (int i = _chapters.Length-1; i >= 0; i--)
            {
                if (ChapterContains(_chapters[i],c))
                    return _chapters[i];
            }
            return null;
        }

        /// <summary>
        /// Maps any chapter, nested ones included, to the page info of the top-level chapter that
        /// contains it.
        /// </summary>
        public ChapterPageInfo GetChapterPageInfo(Chapter chapter)
        {
            CheckChapter(chapter);
            var c = GetChapterContains(chapter);
            var index = Array.IndexOf(_chapters, c);
            return _chaptersPageInfo[index];

        }

        #endregion

        #region IPageCountEstimator methods

        /// <summary>
        /// Traced with sizes 3000 and 5000: the page counts are 2 and 3, the start pages are 1 and
        /// 3, there are 5 pages in all and 8000 bytes. The percent ranges are 0.0–0.375 and
        /// 0.37501–1.0.
        /// </summary>
        protected void Initialize()
        {
            
            int p = 1;
            _totalPageCount = 0;
            _totalSize = 0;
            _chaptersPageInfo.Clear();
            _chaptersMap.Clear();
            for (int i = 0; i < _chapters.Length; i++)
            {
                int pc = EstimatePageCount(_chapters[i]);
                ChapterPageInfo pi = new ChapterPageInfo
                                     {
                                         Chapter = _chapters[i],
                                         StartPage = p,
                                         PageCount = pc
                                     };
                p += pc;
                _totalPageCount += pc;
                _totalSize += _chapters[i].Size;
                _chaptersPageInfo.Add(pi);
            }

            long pos = 0;
            double pos_p = 0.0;
            for (int i = 0; i < _chaptersPageInfo.Count; i++)
            {
                pos += _chapters[i].Size;
                var pi = _chaptersPageInfo[i];
                pi.StartPagePercent = pos_p;
                pi.LastPagePercent = Math.Round(pos / (double) _totalSize, 5);
                _chaptersMap[pi.Chapter.ZipPath] = pi;
                // The next chapter starts 0.00001 above this one's end, matching the 5-digit
                // rounding, so neighbouring ranges do not overlap.
                pos_p = pi.LastPagePercent + 0.00001;
            }
            FireEstimationChanged();
        }


        protected void FireEstimationChanged()
        {
            if (OnEstimationChanged != null)
                OnEstimationChanged(_totalPageCount);
        }

        protected int EstimatePageCount(Chapter chapter)
        {
            // Rounds up at 2048 bytes per page; for example, 3000 bytes gives 2 pages.
            return (int)Math.Ceiling(chapter.Size/2048.0);
        }


        public void UpdateEstimation(Chapter changed)
        {
            //nothing to do - static estimation
        }

        public void Reset(ConfigChangedEventArgs args)
        {
        }


        public int TotalPages
        {
            get { return _totalPageCount; }
        }

        #endregion

        #region Private methods

        private void CheckChapter(Chapter c)
        {
            if (c == null)
                throw new ArgumentNullException("Given chapter is NULL");
            if (!_chaptersMap.ContainsKey(c.ZipPath))
                throw new ArgumentException("Given chapter not found");
        }

        protected EpubPosition GetLastPage()
        {
            return new EpubPosition {chapterIndex = (short)(_chapters.Length-1), position = _chaptersPageInfo[_chaptersPageInfo.Count -1].LastPage * 2048};
        }

        protected Chapter GetLastChapter()
        {
            if (_chapters.Length == 0)
                return null;
            return _chapters[_chapters.Length - 1];
        }

        #endregion

        #region IPagiantionController methods

        /// <summary>
        /// Finds the chapter whose inclusive range holds the page; the position is the page's
        /// offset within the chapter times 2048. In the example, page 4 gives chapter index 1 and
        /// position 2048. A page outside all ranges falls back to GetLastPage.
        /// </summary>
        public EpubPosition GetPositionForPage(int page)
        {
            var pi = _chaptersPageInfo.Where(c => c.StartPage <= page && c.LastPage >= page).FirstOrDefault();
            if (pi == null)
                return GetLastPage();

            short chapterIndex = (short) _chaptersPageInfo.IndexOf(pi);
            int pageRelative = page - pi.StartPage;
            return new EpubPosition
                       {
                           chapterIndex = chapterIndex,
                           position = pageRelative * 2048
                       };
        }

        /// <summary>
        /// The percent runs from 0 to 100 and is turned into a fraction. Within the matching
        /// chapter the position is scaled over PageCount*2048 bytes. In the example, 50 gives
        /// (0.5-0.37501)/0.62499 ≈ 0.2, times 3*2048 ≈ 1228.
        /// </summary>
        public EpubPosition GetPositionForPercent(double percent)
        {
            double nPercent = percent/100.0;
            var pi = _chaptersPageInfo.Where(c => c.StartPagePercent <= nPercent && c.LastPagePercent >= nPercent).FirstOrDefault();
            if (pi == null)
                return GetLastPage();

            short chapterIndex = (short) _chaptersPageInfo.IndexOf(pi);
            double pagePercentInchapter = ((double)percent/100.0) - pi.StartPagePercent;
            double pagePercentStep = pi.LastPagePercent - pi.StartPagePercent;
            int pagePosInChapter = (int) ((pagePercentInchapter/pagePercentStep)*pi.PageCount*2048.0);
            
            return new EpubPosition
            {
                chapterIndex = chapterIndex,
                position = pagePosInChapter
            };
        }

        public Chapter GetChapterForPage(int page)
        {
            var pi = _chaptersPageInfo.Where(c => c.StartPage <= page && c.LastPage >= page).FirstOrDefault();
            if (pi == null)
                return GetLastChapter();
            return _chapters[_chaptersPageInfo.IndexOf(pi)];
        }

        public Chapter GetChapterForPercent(double percent)
        {
            double nPercent = percent / 100.0;
            var pi = _chaptersPageInfo.Where(c => c.StartPagePercent <= nPercent && c.LastPagePercent >= nPercent).FirstOrDefault();
            if (pi == null)
                return GetLastChapter();
            return _chapters[_chaptersPageInfo.IndexOf(pi)];
        }

        /// <summary>
        /// The result is the chapter's start percent plus its share of the range, as offset over
        /// size. For example, offset 2500 in the 5000-byte chapter gives 0.37501 + 0.62499*0.5 ≈
        /// 0.6875, which rounds to 69.
        /// </summary>
        public int GetPercentForPosition(Chapter c, int offsetInChapter)
        {
            try
            {
                CheckChapter(c);
            }
            catch (Exception)
            {
                throw;
            }

            var cpi = GetChapterPageInfo(c);
            //calculate percent in chapter
            double pagePercents = cpi.LastPagePercent - cpi.StartPagePercent;

            return (int)Math.Round((cpi.StartPagePercent + pagePercents*((double)offsetInChapter/(double)c.Size)) * 100);
        }

        #endregion


        public void Dispose()
        {
            // Drops all subscribers so that the estimator no longer holds references to them.
            this.OnEstimationChanged = null;
        }
    }
}
