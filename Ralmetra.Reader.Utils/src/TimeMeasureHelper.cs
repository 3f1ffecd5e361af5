using System;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Core.Comm.Unlimited;
using Ralmetra.Reader.Utils.Book;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Reader.Utils
{
    /// <summary>
    /// Handles reading time and word count measurement of a session, saving progress through <code>ProgressTracker</code>.
    /// 
    /// Expected usage:
    /// 1) initialize with Version
    /// 2) call StartMeasuringTime() to start a new session
    /// 3) call UpdateWordCount(firstWordIdx, lastWordIdx, prevPageTicks, rawValues) on each page change
    /// 4) call EnteredChapter(regions, chapterIdx, totalWordCount) each time when chapter changes
    /// 5) call StopAndSave() when finished
    /// </summary>
    public class TimeMeasureHelper
    {               
        /// <summary>
        /// Not referenced by any code in this class; the average word speed comes from
        /// TimeStatsInfo instead.
        /// </summary>
        public const int AvgWordsPerMinutePeriod = 45000;
        /// <summary>
        /// One millisecond is 10,000 DateTime/TimeSpan ticks, so 3000 ms on a page is 30,000,000
        /// ticks.
        /// </summary>
        public const long TicksPerMs = 10000;

        /// <value><c>MIN_TIME_SPENT</c> - minimum total time of reading in seconds before progress is updated</value>
        public const long MIN_TIME_SPENT = 60; // seconds        

        public static bool DisableMinWordCountPeriod = false;

        public static readonly long MIN_WORD_COUNT_PERIOD_MS = 3000;
        /// <value><c>MAX_WORD_COUNT_PERIOD_MS</c> - maximum counted time (in milliseconds) before page change event occurs</value>
        public const long MAX_WORD_COUNT_PERIOD_MS = 180000;
                
        public DateTime BookOpenTime { get; protected set; }

        public bool IsStarted { get; protected set; }
        /// <value><c>Version</c> - information about document in reading.</value>
        public Ralmetra.Reader.Db.Documents.VersionInfo Version {
            get { return version; }
        }
        public bool IgnoreStatsWithZeroWordCount { get; set; }
        
        private long minOnPageMs = MIN_WORD_COUNT_PERIOD_MS;
        /// <value><c>MinTimeOnPage</c> - minimal time of page being opened before this page is included in stats (prevents from multiple page changes without actual reading)</value>
        public long MinTimeOnPageMs { 
            get { return minOnPageMs; }
            set {
                if (value < 0)
                    throw new ArgumentOutOfRangeException();
                minOnPageMs = value;                
            }
        }

        private long maxOnPageMs = MAX_WORD_COUNT_PERIOD_MS;
        /// <value><c>MaxTimeOnPage</c> - maximum page reading time (in milliseconds) counted for a single page change</value>
        public long MaxTimeOnPageMs
        {
            get { return maxOnPageMs; }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException();
                maxOnPageMs = value;
            }
        }

        /// <value><c>IgnoreFirstPage</c> - if set to true the time of the first page of a session is not counted</value>
        public bool IgnoreFirstPage { get; set; }

        private readonly Ralmetra.Reader.Db.Documents.VersionInfo version;
        private ProgressTracker progressTracker;
        private IReadRegions currentSessionRegions;
        private FullyReadChapter currChapter;
        private TextRegion lastReportedRegion;

        /// <value><c>CurrentSessionTicksSpent</c> - time spent for reading in current session, in ticks.</value>
        public long CurrentSessionTicksSpent { get; protected set; }
        /// <value><c>WordCount</c> - Word count currently read in current session.</value>
        public int WordCount { get; protected set; }
        /// <value><c>PrevPageWordCount</c> - Word count of the previous page.</value>
        public int PrevPageWordCount { get; protected set; }
        public double AverageWordPerMinute { get; protected set; }
        public TimeSpan AverageWordsTimespan { get; protected set; }
        public DateTime AverageWordsFirstCountedDate { get; protected set; }

        /// <value><c>timerLock</c> - lock on timer related code.</value>
        private object timerLock = new object();

        public TimeMeasureHelper(VersionInfo ver)
        {
            if (ver == null)
            {
                throw new ArgumentNullException("expected a VersionInfo!");
            }
            this.version = ver;
            IgnoreFirstPage = false;
            IgnoreStatsWithZeroWordCount = false;
            MinTimeOnPageMs = MIN_WORD_COUNT_PERIOD_MS;
            MaxTimeOnPageMs = MAX_WORD_COUNT_PERIOD_MS;

            progressTracker = new ProgressTracker(ver);
        }
        
        internal bool CanUpdateProgress() {
            return getTotalReadTime() > MIN_TIME_SPENT;
        }
        
        /// <summary>
        /// Gets the current session time.
        /// </summary>
        /// <returns>The time in seconds.</returns>
        public int GetCurrentSessionSeconds()
        {
            lock (timerLock)
            {
                return (int)(CurrentSessionTicksSpent / TimeSpan.TicksPerSecond);
            }
        }

        /// <summary>
        /// Stops measuring and saves the session.
        /// </summary>
        public void StopAndSave( int bookProgressPercent)
        {
            Log.Verbose(this, $"StopAndSave bookProgressPercent={bookProgressPercent}");
            // True while the book has no start date yet; then a session too short to pass
            // MIN_TIME_SPENT clears the start date again below.
            var isBookStarted = version.StartDate == null;
            version.LastAccess = DateTime.Now;
            version.LastModificationDate = DateTime.Now;

            lock (timerLock)
            {
                // Stopping without a started session still runs StartMeasuringTime, which resets
                // the counters and regions, so nothing from before is saved.
                if (!IsStarted)
                {
                    Log.Warning(this, "time measure stopped but not started");
                    StartMeasuringTime();
                }

                // WordCount and the session ticks are reset only when there was time to save, so a
                // session with no counted time keeps its word count.
                if (CurrentSessionTicksSpent > 0)
                {
                    saveTimeStats(bookProgressPercent);
                    WordCount = 0;
                    CurrentSessionTicksSpent = 0;
                }

                if (isBookStarted && getTotalReadTime() < MIN_TIME_SPENT) {
                    version.StartDate = null;
                }

                IsStarted = false;
            }
        }

        /// <value><c>saveTimeStats()</c> - saves TimeStatsInfo to DB.</value>
        private void saveTimeStats(int bookProgress)
        {
            Log.Verbose(this, $"saveTimeStats bookProgress={bookProgress}");
            // Manual versions never record time or progress, and when IgnoreStatsWithZeroWordCount
            // is set a session with no words read is dropped as well.
            if (version.IsManual || (IgnoreStatsWithZeroWordCount && WordCount == 0))
            {
                return;
            }

            // Whole seconds, truncated: 15,999 ms of ticks saves 15 seconds, and anything under
            // one second saves nothing.
            long secondsPassed = CurrentSessionTicksSpent / TicksPerMs / 1000; // ms to s
            if (secondsPassed == 0)
            {
                return;
            }

            Log.Verbose(this, $"saveTimeStats diffSeconds={secondsPassed}");
            // TimeSpent and TotalTimeSpent both grow by the session seconds, and getTotalReadTime
            // adds them together.
            version.TimeSpent += secondsPassed;
            version.TotalTimeSpent += secondsPassed;

            progressTracker.SaveProgress(bookProgress);

            // The record keeps the session start time from BookOpenTime, which StartMeasuringTime
            // sets, together with the regions read in this session.
            TimeStatsInfo ti = DocObjectsFactory.CreateTimeStatsInfo(BookOpenTime, version);
            ti.ReadTimeSeconds = (int)secondsPassed;
            ti.WordCount = WordCount > 0 ? WordCount : 0;
            ti.ReadRegions = currentSessionRegions;
            ti.IsFinished = true;
            ti.save();

            Log.Verbose(this, $"saveTimeStats TimeStatsInfo saved localStartTime={ti.LocalStartTime} readTimeSeconds={ti.ReadTimeSeconds} wordCount={ti.WordCount} region={ti.RegionsSerialized}");
        }

        /// <summary>
        /// Starts the measuring time, resetting the current session. Called by UpdateWordCount if not started yet.
        /// </summary>
        public void StartMeasuringTime()
        {
            Log.Verbose(this, "StartMeasuringTime");
            lock (timerLock)
            {
                IsStarted = true;
                PrevPageWordCount = 0;
                CurrentSessionTicksSpent = 0;
                BookOpenTime = DateTime.Now;
                currentSessionRegions = new ReadRegions();
                // A session that starts inside a chapter opens that chapter in the new region set,
                // because EnteredChapter will not be called again until the chapter changes.
                if (currChapter != null) {
                    currentSessionRegions.EnteredChapter(currChapter.Index, (int)currChapter.TotalWords);
                }
                progressTracker.Reset();
            }
        }

        [Obsolete("not used anymore?", true)]
        public void UpdateReadingProgress(PageInfo pageInfo)
        {
        }

        /// <summary>
        /// Entereds the chapter - wordcount will start from zero, and readregions will be recalculated.
        /// </summary>
        /// <param name="regions">Regions read in this session (used on top of regions already stored in this book)</param>
        /// <param name="chapterIdx">Chapter index.</param>
        /// <param name="totalWordCount">Total word count in chapter.</param>
        public void EnteredChapter(IReadRegions regions, short chapterIdx, int totalWordCount)
        {
            Log.Verbose(this, $"EnteredChapter chapterIdx={chapterIdx} totalWordCount={totalWordCount}");
            regions.EnteredChapter(chapterIdx, totalWordCount);
            currentSessionRegions.EnteredChapter(chapterIdx, totalWordCount);
            currChapter = new FullyReadChapter {
                Index = chapterIdx,
                TotalWords = totalWordCount
            };
        }

        [Obsolete("use UpdateWordCount(int firstWordIdx, int lastWordIdx, long prevPageTicks, bool rawValues) instead")]
        public bool UpdateWordCount(int wc, long prevPageTicks, bool rawValues)
        {
            return updateWordCount(wc, prevPageTicks, rawValues);
        }

        /// <summary>
        /// Updates the word count.
        /// </summary>
        /// <returns><c>true</c>, if read regions were updated, false otherwise.</returns>
        /// <param name="firstWordIdx">index of first word on page.</param>
        /// <param name="lastWordIdx">index of last word on page.</param>
        /// <param name="prevPageTicks">Previous page ticks.</param>
        /// <param name="rawValues">Wc param - raw values (actual WC) or before to after page change logic</param>
        public bool UpdateWordCount(int firstWordIdx, int lastWordIdx, long prevPageTicks, bool rawValues)
        {
            Log.Verbose(this, $"UpdateWordCount first={firstWordIdx} last={lastWordIdx} prevTicks={prevPageTicks} raw={rawValues}");
            // Both indexes are inclusive: words 10..19 count as 10 words. A reversed or empty
            // range is ignored.
            var wc = lastWordIdx-firstWordIdx+1;
            if (wc <= 0) {
                return false;
            }
            // Nothing is counted until EnteredChapter has set the current chapter, and nothing is
            // counted when the version has no stored read regions.
            if (currChapter == null || currentSessionRegions == null || version == null || version.ReadRegionsData == null) {
                return false;
            }
            var result = updateWordCount(wc, prevPageTicks, rawValues);
            // CheckProgress runs only for an accepted page and only after the total read time
            // passes MIN_TIME_SPENT. It gets the session time in whole seconds.
            bool readRegionsChanged = result && 
                CanUpdateProgress() && 
                progressTracker.CheckProgress(
                    currChapter.Index, 
                    firstWordIdx, 
                    lastWordIdx, 
                    (int)(CurrentSessionTicksSpent / TimeSpan.TicksPerSecond)
                );

            if (!result)
            {
                // A page that was rejected, for example for being shown too briefly, still becomes
                // the pending region in page-change mode, so the next accepted change marks it as
                // read.
                if (!rawValues)
                {
                    lock (timerLock)
                    {
                        lastReportedRegion = new TextRegion(firstWordIdx, lastWordIdx);
                    }
                }
                /* this update is not used to start session, so exit here */
                return false;
            }

            // With raw values the current page is marked read straight away. Otherwise the page
            // reported at the previous change is marked read, and the current page waits until the
            // next accepted change.
            if (rawValues)
            {
                currentSessionRegions.ReadWords(firstWordIdx, lastWordIdx);
                version.ReadRegionsData.ReadWords(firstWordIdx, lastWordIdx);
            }
            else
            {
                lock (timerLock)
                {
                    if (lastReportedRegion != null) {
                        currentSessionRegions.ReadWords(lastReportedRegion.FirstWord, lastReportedRegion.LastWord);
                        version.ReadRegionsData.ReadWords(lastReportedRegion.FirstWord, lastReportedRegion.LastWord);
                        lastReportedRegion = new TextRegion(firstWordIdx, lastWordIdx);
                    }
                    else {
                        /* skip current page, store it for later */
                        lastReportedRegion = new TextRegion(firstWordIdx, lastWordIdx);
                    }
                }
            }

            return readRegionsChanged;
        }

        private bool updateWordCount(int currentPageWC, long prevPageTicks, bool rawValues)
        {
            Log.Verbose(this, $"updateWordCount currentPageWC={currentPageWC} prevPageTicks={prevPageTicks} rawValues={rawValues}");
            // Time on one page is capped at MaxTimeOnPageMs. With the default of 180,000 ms, a
            // page left open for ten minutes counts as three.
            prevPageTicks = Math.Min(MaxTimeOnPageMs * TicksPerMs, prevPageTicks);
            Log.Verbose(this, $"adjusted prevPageTicks={prevPageTicks}");
            // Pages shown for less than MinTimeOnPageMs add no time and no words. Their word count
            // is still kept as the previous page for the next change.
            if (prevPageTicks < MinTimeOnPageMs * TicksPerMs) {
                Log.Verbose(this, $"prevPageTicks lower than {MinTimeOnPageMs * TicksPerMs}, returning");
                PrevPageWordCount = currentPageWC;
                return false;
            }
            var ret = false;

            lock (timerLock)
            {
                if (!IsStarted)
                {
                    StartMeasuringTime();
                }

                // PrevPageWordCount is 0 only at a session start or after an empty page, so in
                // page-change mode that marks the first page.
                var isFirstPage = !rawValues && PrevPageWordCount == 0;

                /* check if we should use previous value -- this is the default for WT, and the only model for RT */
                if (!rawValues)
                {
                    // In page-change mode the time passed in belongs to the page being left, so
                    // that page's words are added now, and the current page's words are added at
                    // the next change.
                    if (PrevPageWordCount >= 0) {
                        WordCount += PrevPageWordCount;
                    }
                    PrevPageWordCount = currentPageWC;
                }
                else
                {
                    //case we use the actual values, or never dispatch page change events
                    WordCount += currentPageWC;
                }

                // With IgnoreFirstPage set, the first page's time is dropped but its words are
                // already counted, and the method reports that the update was not used.
                if (isFirstPage && IgnoreFirstPage) {
                    return false;
                }
                
                Log.Verbose(this, $"CurrentSessionTicksSpent={CurrentSessionTicksSpent}+{prevPageTicks}");
                CurrentSessionTicksSpent += prevPageTicks;
                ret = true;
            }
            
            return ret;
        }
        
        public long getTotalReadTime() {
            lock (timerLock)
            {
                // The stored seconds are added to the whole seconds of the running session: 90
                // stored plus 45,500 ms of session gives 135.
                var ret = version.TimeSpent + version.TotalTimeSpent;
                
                if (CurrentSessionTicksSpent == 0)
                    return ret;
                
                var sessionMs = CurrentSessionTicksSpent / TicksPerMs;
                
                return ret + ( sessionMs / 1000);
            }
        }
        
        /// <summary>
        /// Prepares the stats by querying them once.
        /// </summary>
        public static void PrepareStats() {
            TimeStatsInfo.GetAverageReadTimeSecondsInLastWeek();
            TimeStatsInfo.GetAverageWordSpeedPerMinuteInLastWeek();
        }

        /// <summary>
        /// Based on average words per minute, returns time required to read given number of words
        /// </summary>
        /// <param name="words">How many words</param>
        /// <param name="currSession">Currently opened session (null if unknown)</param>
        /// <returns></returns>
        public static TimeSpan GetTimeToRead(int words, TimeMeasureHelper currSession) {
            // 200 wpm is used unless more than 300 seconds have been read across the last week and
            // the current session.
            var avgWpm = 200d; //default
            var readTimeSeconds = TimeStatsInfo.TotalReadTimeSecondsInLastWeek();
            var currentSes = currSession != null ? currSession.GetCurrentSessionSeconds () : 0;
            /* minimal time for making sure stats don't depend on first stat recorded in this session */
            if (currentSes + readTimeSeconds > 300) {			
                var avgWpmLastWord = TimeStatsInfo.GetAverageWordSpeedPerMinuteInLastWeek();
                
                /* calculate avg wpm inside this session so far */
                if (currSession != null && currentSes > 0) {
                    // Uses the words in this session over its minutes, for example 600 words in
                    // 180 s gives 200 wpm, and weights that by session seconds against the weekly
                    // average.
                    var avgWpmThisSession = currSession.WordCount / (currentSes / 60.0);
                
                    avgWpm = (avgWpmLastWord * readTimeSeconds + avgWpmThisSession * currentSes) /
                             (currentSes + readTimeSeconds);
                }
                else {
                    avgWpm = avgWpmLastWord;
                }
                // A zero average would make the division below infinite, so it falls back to 200.
                if (avgWpm == 0)
                    avgWpm = 200;
            }

            // For example, 3000 words at 200 wpm gives 15 minutes.
            return TimeSpan.FromMinutes(words / avgWpm);
        }
        
        /// <summary>
        /// Word count in a time period.
        /// </summary>
        private class WordCountValue
        {
            /// <value><c>Ticks</c> - time period in Ticks.</value>
            public long Ticks;
            /// <value><c>WordCount</c> - number of words in the period.</value>
            public int WordCount;
        }
    }
}
