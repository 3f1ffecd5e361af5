/*
 * Estimates pages from byte sizes and improves the estimate as real page counts come in. Anchor
 * children are skipped. Each chapter uses its measured ActualPageCount if known, or else
 * size/bytesPerPage. bytesPerPage starts at 1000 and is recomputed from measured chapters whenever
 * UpdateEstimation sees a new count. Every rebuild through Initialize rebuilds the page and
 * percent tables and raises OnEstimationChanged with the new total.
 */
using System;
using System.Collections.Generic;

namespace Ralmetra.Core.Epub.Reader.Container
{
    public  class DefaultPageCountEstimator:IPageCountEstimator, IDisposable
    {
        #region Fields & Properties

        private readonly Chapter[] chapters;
        private Dictionary<string, ChapterPageData> chapterMap;
        private List<ChapterPageData> pages;
        /// <summary>
        /// Bytes per page, used both to estimate page counts and to turn relative pages into byte
        /// positions.
        /// </summary>
        private float bytesPerPage = 1000;
        /// <summary>
        /// Counts the recalculations since the last reset, so Reset does nothing when nothing was
        /// learned.
        /// </summary>
        private int updateCount;

        private long totalChapterSize;
        private int totalPageCount;

        public event Action<int> OnEstimationChanged;

        private class ChapterPageData
        {
            public Chapter Chapter { get; set; }
            public int StartPage { get; set; }
            public int PageCount { get; set; }
            public float StartPercent { get; set; }
            public float EndPercent { set { endPercent = value; } }
            #pragma warning disable 169
            private float endPercent;
            #pragma warning restore 169
        }
        #endregion

        #region Constructor

        internal DefaultPageCountEstimator(Chapter[] all)
        {
            List<Chapter> cl = new List<Chapter>();
            foreach (var c in all)
            {
                if (!c.IsAnchorChild)
                {
                    cl.Add(c);
                }
            }
            chapters = cl.ToArray();
            Initialize();
        }
        #endregion

        #region IPaginationController methods
        /// <summary>
        /// Traced with sizes 3000 and 5000 at 1000 bytes per page: the counts are 4 and 6, and the
        /// starts are 1 and 5. totalPageCount ends as the next free page, 11, one more than the
        /// pages summed. The start percents are 1/11 ≈ 0.09 and 5/11 ≈ 0.45.
        /// </summary>
        void Initialize()
        {
            pages = new List<ChapterPageData>(chapters.Length);
            chapterMap = new Dictionary<string, ChapterPageData>(chapters.Length);
            int page = 1;
            totalChapterSize = 0;
            for (int i = 0; i < chapters.Length; i++)
            {
                ChapterPageData d = new ChapterPageData();
                d.Chapter = chapters[i];
                d.StartPage = page;
                if (chapters[i].ActualPageCountIsKnown)
                {
                    d.PageCount = chapters[i].ActualPageCount;
                }
                else
                {
                    d.PageCount = EstimatePageCount(chapters[i]);
                    // The estimate is also stored on the chapter itself.
                    chapters[i].EstimatedPageCount = d.PageCount;
                }
                page += d.PageCount;
                totalChapterSize += this.chapters[i].Size;
                pages.Add(d);
            }

            totalPageCount = page;

            float fTotalPageCount = (float)totalPageCount;

            foreach (var d in pages)
            {
                d.StartPercent = d.StartPage / fTotalPageCount;
                d.EndPercent = (d.StartPage + d.PageCount) / fTotalPageCount;
                chapterMap[d.Chapter.ZipPath] = d;
            }
            FireEstimationChangedEvent();
        }


        int EstimatePageCount(Chapter c)
        {
            // Truncates and then adds one, so every chapter has at least one page; 3000 bytes at
            // 1000 per page gives 4.
            return (int)(c.Size / bytesPerPage) + 1;
        }

        /// <summary>
        /// Acts only once the chapter has a real count; anchor children are replaced by their
        /// top-level ancestor. bytesPerPage becomes the total size over the total pages of all
        /// measured chapters; for example, a single 3000-byte chapter measured at 5 pages gives
        /// 600.
        /// </summary>
        public void UpdateEstimation(Chapter changed)
        {
            if (!changed.ActualPageCountIsKnown)
                return;
            while (changed.IsAnchorChild && changed.Parent != null)
                changed = changed.Parent;
            if (changed.IsAnchorChild)
                return;

            float pagesFromChapters = 0;
            float sizeForChapters = 0;
            foreach (var c in pages)
            {
                if (c.Chapter.ActualPageCountIsKnown)
                {
                    sizeForChapters += c.Chapter.Size;
                    pagesFromChapters += c.Chapter.ActualPageCount;
                }
            }

            bytesPerPage = sizeForChapters/pagesFromChapters;

            Initialize();


            updateCount++;
        }

        /// <summary>
        /// Night-mode changes keep the layout. Any other change clears every measured count and
        /// rebuilds. bytesPerPage keeps its last learned value, so the new estimates use it.
        /// </summary>
        public void Reset(ConfigChangedEventArgs args)
        {
            if (this.updateCount == 0)
                return;
            
            if (args.Type == ConfigChageType.NightMode)
                return;
            
            this.updateCount = 0;
            foreach (var c in chapters)
                c.ResetActualPageCount();

            Initialize();
        }

        public int TotalPages
        {
            get
            {
                return totalPageCount;
            }
        }
        
        void FireEstimationChangedEvent()
        {
            var ev = OnEstimationChanged;
            if (ev!=null)
                ev(TotalPages);
        }
        #endregion

        #region IPagiantionController methods

        public int GetPercentForPosition(Chapter c, int offsetInChapter)
        {
            if (c == null)
                throw new ArgumentNullException("chapter");
            if (!chapterMap.ContainsKey(c.ZipPath))
                throw new ArgumentException("chapter not found");

            // The chapter's start percent plus the offset as a share of the whole book's bytes.
            // For example, offset 1000 in the chapter starting at 0.45 of an 8000-byte book gives
            // (0.45+0.125)*100 ≈ 58.
            return (int)Math.Round((chapterMap[c.ZipPath].StartPercent + (float)offsetInChapter / (float)totalChapterSize) * 100);
        }

        public EpubPosition GetPositionForPage(int page)
        {
            int idx;
            var p = GetByPage(page, out idx);
            if (p == null)
            {
                return GetLastPage();
            }
            // Turns the page's offset inside the chapter into bytes at the current bytesPerPage.
            int pageRelative = page - p.StartPage;
            return new EpubPosition
            {
                chapterIndex = (short)idx,
                position = (int)(pageRelative * bytesPerPage)
            };
        }

        /// <summary>
        /// Points at the start of the last estimated page of the last chapter.
        /// </summary>
        EpubPosition GetLastPage()
        {
            return new EpubPosition
            {
                chapterIndex = (short)(chapters.Length - 1),
                position = (int)((pages[pages.Count - 1].PageCount - 1) * bytesPerPage)
            };
        }

        public EpubPosition GetPositionForPercent(double percent)
        {
            int idx;
            // The percent is cut to a whole number for the chapter lookup, but the full value is
            // used for the offset below.
            var p = GetByPercent((int)percent, out idx);
            if (p == null)
            {
                return GetLastPage();
            }
            float chapterPercent = (float)percent / 100.0f - p.StartPercent;
            // The percent past the chapter's start is scaled by the whole book's byte size to give
            // a byte offset inside the chapter.
            float chpterPortionSize = chapterPercent * totalChapterSize;

            var chapterPos = (int)chpterPortionSize;
            return new EpubPosition
            {
                chapterIndex = (short)idx,
                position = chapterPos
            };
        }

        public Chapter GetChapterForPage(int page)
        {
            int idx;
            var r = GetByPage(page, out idx);
            if (r == null)
            {
                return pages[pages.Count - 1].Chapter;
            }
            return r.Chapter;
        }

        public Chapter GetChapterForPercent(double percent)
        {
            int idx;
            var p = GetByPercent((int)percent, out idx);
            if (p == null)
            {
                return pages[pages.Count - 1].Chapter;
            }
            return p.Chapter;
        }

        /// <summary>
        /// Moves past every chapter starting at or before the page, then steps back one. In the
        /// example, page 6 passes starts 1 and 5 (idx 2) and lands on chapter 1. A page before the
        /// first start stays at chapter 0.
        /// </summary>
        ChapterPageData GetByPage(int page, out int idx)
        {
            idx = 0;
            // Finds the first chapter starting after page, then steps back one to the
            // chapter containing it.
            while (idx < pages.Count && pages[idx].StartPage <= page)
                idx++;

            if (idx > 0)
                idx--;

            return pages[idx];
        }

        /// <summary>
        /// Values outside 0–100 throw. 100 returns null with idx on the last chapter, so callers
        /// use their last-chapter fallback. The comparison is strict, so in the example 45 stops at
        /// the chapter starting at 45.45 and steps back to chapter 0.
        /// </summary>
        ChapterPageData GetByPercent(int percent, out int idx)
        {
            idx = 0;

            if (percent < 0 || percent > 100)
                throw new ArgumentOutOfRangeException();
            
            if (percent == 100)
            {
                idx = pages.Count - 1;
                return null;
            }
            while (idx < pages.Count && pages[idx].StartPercent * 100 < percent)
                idx++;

            if (idx > 0)
                idx--;

            return pages[idx];
        }
        #endregion


        public void Dispose()
        {
            this.OnEstimationChanged = null;
        }
    }
}
