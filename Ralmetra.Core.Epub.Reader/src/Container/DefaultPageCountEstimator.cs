using System;
using System.Collections.Generic;

namespace Ralmetra.Core.Epub.Reader.Container
{
    /// <summary>
    /// Page count estimator templet
    /// </summary>
    public class DefaultPageCountEstimator : IPageCountEstimator, IDisposable
    {
        private readonly Chapter[] chapters;

        /// <summary>
        /// Rebuilt from scratch by every Initialize call, keyed by ZipPath.
        /// </summary>
        private Dictionary<string, ChapterPageData> chapterMap;

        private List<ChapterPageData> pages;

        /// <summary>
        /// Counts UpdateEstimation calls that refined bytesPerPage since the last Reset; while it
        /// is 0, Reset does nothing.
        /// </summary>
        private int updateCount;

        private long totalChapterSize;

        private int totalPageCount;

        /// <summary>
        /// Каждая книга делится на страницы.
        /// В процессе чтения, размер книг возрастает.
        /// Для того, чтобы не было скачков, нужно определить 
        /// сколько в среднем на странице используется байт данных.
        /// 
        /// При первом чтении - 1000, то есть в одной странице содержится
        /// 1000 байт чистого текста, без стилей и тегов.
        /// Если количество страниц изменилось по причине того, что
        /// не все главы имеют метаморфоз, то средний размер страницы
        /// пересчитывается исходя из размера глав, тегов и стилей в главе.
        /// </summary>
        private float bytesPerPage = 1000;

        /// <summary>
        /// Anchor children are excluded, as in ConstBookLengthPageEstimator.
        /// </summary>
        internal DefaultPageCountEstimator(Chapter[] all)
        {
            var al = new List<Chapter>();
            foreach (var item in all)
                if (!item.IsAnchorChild)
                    al.Add(item);

            chapters = al.ToArray();

            Initialize();
        }

        /// <summary>
        /// A known actual page count takes precedence over the estimate; estimates are written back
        /// to the chapter as EstimatedPageCount.
        /// </summary>
        private void Initialize()
        {
            pages = new List<ChapterPageData>(chapters.Length);
            chapterMap = new Dictionary<string, ChapterPageData>(chapters.Length);

            var currentPage = 1;
            totalChapterSize = 0;

            for (var i = 0; i < chapters.Length; i++)
            {
                var data = new ChapterPageData();
                data.Chapter = chapters[i];
                data.StartPage = currentPage;

                if (chapters[i].ActualPageCountIsKnown)
                {
                    data.PageCount = chapters[i].ActualPageCount;
                }
                else
                {
                    data.PageCount = EstimatePageCount(chapters[i]);
                    chapters[i].EstimatedPageCount = data.PageCount;
                }

                currentPage += data.PageCount;
                totalChapterSize += chapters[i].Size;

                this.pages.Add(data);
            }

            // This is the page after the last chapter, so it equals the sum of page counts plus
            // one. Example: counts 3 and 2 give 6.
            totalPageCount = currentPage;
            float ftotal = totalPageCount;
            foreach (var item in this.pages)
            {
                // Percents are page-based fractions of that total. Example: with total 6, a
                // chapter starting at page 4 with 2 pages spans 4/6..6/6.
                item.StartPercent = item.StartPage / ftotal;
                item.EndPercent = (item.StartPage + item.PageCount) / ftotal;
                chapterMap[item.Chapter.ZipPath] = item;
            }

            FireEstimationChangedEvent();
        }

        private int EstimatePageCount(IChapter c)
        {
            // Truncates, then adds one, so every chapter has at least one page. Example: size 2500
            // at 1000 bytes per page gives 3; size 0 gives 1.
            return (int)((float)c.Size / bytesPerPage) + 1;
        }

        public void UpdateEstimation(IChapter changed)
        {
            // A null argument and a non-Chapter implementation both raise ArgumentNullException.
            var ch = changed as Chapter;
            if (ch == null)
                throw new ArgumentNullException("changed");

            if (!ch.ActualPageCountIsKnown) //actual page count can be zero for empty content 
                return;

            // Climbs to the first ancestor that is not an anchor child, which is the chapter
            // listed in pages.
            while (ch.IsAnchorChild && ch.Parent != null)
                ch = (Chapter)ch.Parent;
            if (ch.IsAnchorChild)
            {
                //hack: it's impossible to get Chapter, where ActualPageCount = 0
                return;
            }
            //estimate

            float totalActualLenght = 0;
            // The new bytesPerPage is the average over chapters whose actual count is known.
            // Example: 6000 bytes over 5 pages gives 1200, which then re-estimates the remaining
            // chapters.
            float totalActualPageCount = 0;
            foreach (var item in pages)
            {
                if (item.Chapter.ActualPageCountIsKnown)
                {
                    totalActualLenght += item.Chapter.Size;
                    totalActualPageCount += item.Chapter.ActualPageCount;
                }
            }

            if (totalActualPageCount > 0)
                bytesPerPage = totalActualLenght / totalActualPageCount;

            Initialize();

            updateCount++;
        }

        /// <summary>
        /// Clears all actual page counts and rebuilds from estimates; night mode is skipped because
        /// colors do not change layout.
        /// </summary>
        public void Reset(ConfigChangedEventArgs args)
        {
            if (updateCount == 0)
                return; //нет смысла обновлять кэш.			

            if (args.Type == ConfigChageType.NightMode) //цвета не имеют отношения к пагинации
                return;

            updateCount = 0;
            foreach (var item in chapters)
                item.ResetActualPageCount();

            Initialize();
        }

        #region IPageCountEstimator Members

        public int TotalPages => totalPageCount;

        public event Action<int> OnEstimationChanged;

        private void FireEstimationChangedEvent()
        {
            OnEstimationChanged?.Invoke(TotalPages);
        }

        public int GetPercentForPosition(IChapter c, int offsetInChapter)
        {
            if (c == null)
                throw new ArgumentNullException("chapter");
            if (!chapterMap.ContainsKey(c.ZipPath))
                throw new ArgumentException("chapter not found");

            // The chapter's start percent is page-based, but the offset is added as a fraction of
            // the whole book's byte size.
            return (int)Math.Round(((chapterMap[c.ZipPath].StartPercent + ((float)offsetInChapter / (float)totalChapterSize)) * 100));
        }

        public int GetChapterPages(IChapter c)
        {
            if (c == null)
                throw new ArgumentNullException("chapter");
            if (!chapterMap.ContainsKey(c.ZipPath))
                throw new ArgumentException("chapter not found");

            return chapterMap[c.ZipPath].PageCount;
        }

        public int GetChapterStartPage(IChapter c)
        {
            if (c == null)
                throw new ArgumentNullException("chapter");
            if (!chapterMap.ContainsKey(c.ZipPath))
                throw new ArgumentException("chapter not found");

            return chapterMap[c.ZipPath].StartPage;
        }

        public EpubPosition GetPositionForPage(int page)
        {
            int cIdx = 0;
            var x = GetByPage(page, out cIdx);
            if (x == null)
            {
                //out of diapazon
                return GetLastPage();
            }

            var r = page - x.StartPage;

            return new EpubPosition() { chapterIndex = (short)cIdx, position = (int)((r) * bytesPerPage) };
        }

        public EpubPosition GetPositionForPercent(double percent)
        {
            int cIdx = 0;
            var x = GetByPercent((int)percent, out cIdx);
            if (x == null)
            {
                //out of diapazon
                return GetLastPage();
            }

            // Example: percent 50, StartPercent 0.4, total size 10000: 0.1 *
            // 10000 = 1000.
            var r = (int)((((float)percent / 100) - x.StartPercent) * totalChapterSize);

            return new EpubPosition() { chapterIndex = (short)cIdx, position = r };
        }

        private EpubPosition GetLastPage()
        {
            return new EpubPosition() { chapterIndex = (short)(chapters.Length - 1), position = (int)((pages[pages.Count - 1].PageCount - 1) * bytesPerPage) };

        }

        public IChapter GetChapterForPage(int page)
        {
            int cidx = 0;
            var x = GetByPage(page, out cidx);
            if (x == null)
                return pages[pages.Count - 1].Chapter;
            return x.Chapter;
        }

        public IChapter GetChapterForPercent(double percent)
        {
            int cidx = 0;
            var x = GetByPercent((int)percent, out cidx);
            if (x == null)
                return pages[pages.Count - 1].Chapter;
            return x.Chapter;
        }

        /// <summary>
        /// Stops at the first chapter whose StartPage is greater than page, then steps back one. A page
        /// past every start resolves to the last chapter. The result is null only when the list is
        /// empty, in which case it throws instead.
        /// </summary>
        private ChapterPageData GetByPage(int page, out int idx)
        {
            idx = 0;
            while (idx < pages.Count) //сдвигаем главу пока у нее не появится страница, более высокая чем нам требуется
            {
                if (pages[idx].StartPage > page)
                    break;
                idx++;
            }
            if (idx > 0)
                idx--;//беперь стоим на предыдущей главе

            return pages[idx];
        }

        /// <summary>
        /// Callers pass the percent truncated to int. Exactly 100 returns null so that callers fall
        /// back to the last chapter; values outside 0..100 throw.
        /// </summary>
        private ChapterPageData GetByPercent(int percent, out int idx)
        {
            idx = 0;

            if (percent < 0 || percent > 100)
                throw new ArgumentOutOfRangeException();

            if (percent == 100) //hacky
            {
                idx = pages.Count - 1;
                return null;
            }
            while (idx < pages.Count) //сдвигаем главу пока у нее не появится процент, больше чем  требуется
            {
                if (pages[idx].StartPercent * 100 >= percent)
                    break;
                idx++;
            }
            if (idx > 0)
                idx--;//беперь стоим на предыдущей главе

            return pages[idx];
        }

        public void Dispose()
        {
            OnEstimationChanged = null;
        }

        #endregion

        private class ChapterPageData
        {
            public Chapter Chapter { get; set; }

            public int StartPage { get; set; }

            public int PageCount { get; set; }

            public float StartPercent { get; set; }

            public float EndPercent { get; set; }
        }
    }
}
