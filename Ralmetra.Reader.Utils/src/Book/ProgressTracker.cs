/*
 * Decides when reading progress is worth reporting and records it on the book. CheckProgress takes
 * each shown page's word range and counts consecutive words: a count grows while pages overlap the
 * last one or a new chapter starts at word 0, and restarts on any jump. It returns true once that
 * count passes a threshold and the session time passes the start limit. SaveProgress only ever
 * raises the stored percent and, from 95, sets the end date once total reading time exceeds an
 * estimate based on the page count.
 */
using System;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Core.Comm.Unlimited;

namespace Ralmetra.Reader.Utils.Book
{
    public class ProgressTracker
    {
        private VersionInfo book;

        public long MinTimeToStartProgressTracking { get; set; }

        private long minTimeReadSeconds;

        private TextRegion lastReportedRegion;
        private int lastChapterIdx = -1;
        private int consecutiveWordsRead = 0;

        public ProgressTracker(VersionInfo ver)
        {
            // 5 okresów
            MinTimeToStartProgressTracking = TimeMeasureHelper.MIN_WORD_COUNT_PERIOD_MS / 1000L * 5L;

            book = ver;

            if (!ver.TotalRalmetraPages.HasValue)
            {
                return;
            }
            
            // Example: 300 pages give 300 * 200 / 300 * 60 * 0.8 = 9600. With no page count the
            // value stays 0, so any positive total time passes the check in SaveProgress.
            minTimeReadSeconds = (long)(ver.TotalRalmetraPages.Value * 200d / 300d * 60 * 0.8);
        }

        /// <summary>
        /// Clears the tracking state so the next CheckProgress only seeds a region and returns
        /// false.
        /// </summary>
        internal void Reset()
        {
            lastReportedRegion = null;
            lastChapterIdx = -1;
            consecutiveWordsRead = 0;
        }

        /// <summary>
        /// Checks progress status and determines, whether progress should be reported now.
        /// </summary>
        /// <param name="chapterIdx"></param>
        /// <param name="firstWordIdx"></param>
        /// <param name="lastWordIdx"></param>
        /// <param name="currSessionReadTime"></param>
        /// <returns></returns>
        public bool CheckProgress(int chapterIdx, int firstWordIdx, int lastWordIdx, int currSessionReadTime)
        {
            // The first page after a reset only seeds the region and the count, and is never
            // reported.
            if (lastReportedRegion == null)
            {
                lastReportedRegion = new TextRegion(firstWordIdx, lastWordIdx);
                consecutiveWordsRead = lastReportedRegion.WordCount;
                lastChapterIdx = chapterIdx;
                return false;
            }

            // Widening the range by one word on each side, clamped at 0, lets a directly following
            // page intersect the previous region.
            TextRegion newRegion = new TextRegion(Math.Max(0, firstWordIdx - 1), lastWordIdx + 1);

            if (newRegion.IntersectsWith(lastReportedRegion) || ((chapterIdx == lastChapterIdx + 1) && (firstWordIdx == 0)))
            {
                consecutiveWordsRead += newRegion.WordCount;
            }
            else
            {
                consecutiveWordsRead = newRegion.WordCount;
            }

            // Min ilość nowych słów policzonych w tej iteracji
            int minWordCountForProgressToBeSaved = Math.Max(200, newRegion.WordCount + 1);

            lastReportedRegion = newRegion;
            lastChapterIdx = chapterIdx;


            if (consecutiveWordsRead > minWordCountForProgressToBeSaved && currSessionReadTime > MinTimeToStartProgressTracking)
            {
                return true;
            }

            return false;
        }



        /// <summary>
        /// Saves(reports) progress in database.
        /// </summary>
        /// <param name="percent"></param>
        internal void SaveProgress(int percent)
        {
            // A percent not above the stored one is ignored, so progress never goes down.
            if (percent <= book.Progress)
            {
                return;
            }     

            book.Progress = percent;

            if (book.Progress < 95)
            {
                return;
            }

            if (minTimeReadSeconds < book.TotalTimeSpent)
            {
                book.EndDate = System.DateTime.Now;
            }
        }
    }
}
