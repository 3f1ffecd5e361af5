/*
 * Searches the text of an EPUB for a phrase on a background task. Each hit is delivered through
 * OnSearchHit, and OnSearchEnd fires once the run finishes. Search starts the task, which walks
 * the chapters from the stored start point through a SearchWorker and wraps from the last chapter
 * to the first table-of-contents chapter. It stops after the requested number of hits or on
 * getting back to the first start point. Shared state is guarded by searchLock, and the task
 * writes its final position back so the next Search continues where the last one stopped. Extra
 * hits found in the same text run are cached for the next call.
 */
using Ralmetra.Core.Epub.Reader.Container;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ralmetra.Core.Epub.Reader.Search
{
    public class EpubTextFinder : IDisposable
    {
        /// <summary>
        /// Guards the search position, the cache, the flags and the task reference, which are
        /// shared by the task and the public methods.
        /// </summary>
        private readonly object searchLock = new object();

        private readonly EpubContainer epub;
        //内部维护一个匹配内容的连接队列。
        private readonly List<FoundMatch> cachedMatches = new List<FoundMatch>();
				
        /// <summary>
        /// Where the next Search resumes. SetStartPoint and Reset update it, and so does the end of
        /// each search run.
        /// </summary>
        private IChapter searchStartChapter;
        private int searchStartOffset;
        /// <summary>
        /// The first start point ever set. A search that has wrapped around the book counts as
        /// complete on reaching it again, and Reset returns to it.
        /// </summary>
        private IChapter firstEverStartPoint;
        private int firstEverStartOffset;

        private System.Threading.Tasks.Task searchThread;
        private string phrase;
        private int hitsToFind;
        /// <summary>
        /// True once a run has wrapped past the last chapter to the first one.
        /// </summary>
        private bool reachedEpubEnd;
        /// <summary>
        /// Set by StopSearch and checked by the task after each worker call.
        /// </summary>
        private bool shouldStop;
        /// <summary>
        /// Incremented by Reset. A task compares it with the value it captured at start and skips
        /// writing back its position and leftover hits if the two differ.
        /// </summary>
        private int resetCount;
        private volatile bool isDisposed;

        public EpubTextFinder(EpubContainer epub)
        {
            this.epub = epub;
        }

        /// <summary>
        /// 重置搜索状态。
        /// </summary>
        public void Reset()
        {
            // Only asks a running task to stop. A task started before this reset does not write
            // its final position back.
            lock (searchLock)
            {
                StopSearch();
                resetCount++;
                searchStartChapter = firstEverStartPoint;
                searchStartOffset = firstEverStartOffset;
                reachedEpubEnd = false;
                cachedMatches.Clear();
            }
        }

        /// <summary>
        /// 搜索的起始点。
        /// </summary>
        /// <param name="c"></param>
        /// <param name="offset"></param>
        public void SetStartPoint(IChapter c, int offset)
        {
            lock (searchLock)
            {
                searchStartChapter = c;
                searchStartOffset = offset;
                // Cached hits belong to the old position, so they are dropped.
                cachedMatches.Clear();
                // Only the first call fixes the wrap-around end point. Later calls move the start
                // without changing it.
                if (firstEverStartPoint == null)
                {
                    firstEverStartPoint = searchStartChapter;
                    firstEverStartOffset = searchStartOffset;
                }
            }
        }

        /// <summary>
        /// 是否是搜整本书
        /// </summary>
        public bool SearchedWholeBook
        {
            get
            {
                lock (searchLock)
                {
                    return reachedEpubEnd;
                }
            }
        }
        /// <summary>
        /// 当前被搜的字符串。
        /// </summary>
        public string CurrentSearchPhrase
        {
            get
            {
                lock (searchLock)
                {
                    return phrase;
                }
            }
        }

        /// <summary>
        /// 开始异步搜索
        /// </summary>
        /// <param name="phrase"></param>
        /// <param name="maxHits"></param>
        public void Search(string phrase, int maxHits)
        {

            lock (searchLock)
            {
                //搜索正在执行中
                if (searchThread != null)
                    return;
                this.phrase = phrase;
                hitsToFind = maxHits;
                shouldStop = false;
                // With no start point set, the search begins at offset 0 of the first
                // table-of-contents chapter, which also becomes the wrap-around end point. An
                // empty table of contents starts no task.
                if (searchStartChapter == null)
                {
                    IChapter[] chaps = epub.GetToc();
                    if (chaps.Length == 0)
                        return;
                    searchStartChapter = chaps[0];
                    firstEverStartPoint = chaps[0];
                    firstEverStartOffset = 0;
                }

                // Find runs as a Task on the thread pool, so hit and end events are raised on that
                // thread rather than the caller's.
                searchThread = new Task(Find);
                searchThread.Start();
            }
        }

        /// <summary>
        /// Continue with the search for finding another maxHits rows.
        /// </summary>
        /// <param name="maxHits">how many hits to find</param>
        public void Search(int maxHits)
        {
            // Reuses the last phrase, and does nothing if no non-empty phrase has been given yet.
            if (String.IsNullOrEmpty(phrase))
                return;
            Search(phrase, maxHits);
        }

        //搜索的实际方法。
        private void Find()
        {
            string seachPhrase;
            IChapter searchChapter;
            String searchContent;
            int searchOffset;
            bool reachedFileEnd;
            bool searchedWholeBook;
            IChapter startChapter;
            int startOffset;
            int generation;
            // Takes a snapshot of the shared state so that the search loop below can run without
            // holding the lock.
            lock (searchLock)
            {
                generation = resetCount;
                seachPhrase = phrase;
                searchChapter = searchStartChapter;
                searchOffset = searchStartOffset;

                startChapter = firstEverStartPoint;
                startOffset = firstEverStartOffset;

                reachedFileEnd = reachedEpubEnd;
            }
            try
            {
                if (String.IsNullOrEmpty(seachPhrase))
                    return;
                int foundHits = 0;
                List<FoundMatch> foundMatches = new List<FoundMatch>();
                // Hits left from the previous run are delivered first, and each one lowers
                // hitsToFind. For example, with 3 cached hits and maxHits 5, three are replayed
                // and the worker then looks for 2 more.
                lock (searchLock)
                {
                    while (hitsToFind > 0 && cachedMatches.Count > 0)
                    {
                        FoundMatch nm = cachedMatches[0];
                        cachedMatches.RemoveAt(0);
                        hitsToFind--;
                        foundMatches.Add(nm);
                    }
                }

                foreach (FoundMatch match in foundMatches)
                {
                    // Without an estimator the cached hits are delivered without a percentage.
                    if (epub.Estimator != null)
                        match.PercentInBook = epub.Estimator.GetPercentForPosition(match.FoundIn, match.Offset);

                    FireSearchHit(match);
                    // Moves the resume point past each replayed hit so that the new worker starts
                    // after the last one.
                    searchOffset = match.NextSearchStartPosition();
                    searchChapter = match.FoundIn;
                }
                // A new worker is built for every run, starting at the resumed chapter and byte
                // offset.
                SearchWorker sw = new SearchWorker(searchChapter, searchOffset);

                // Keeps going until enough hits are found or, after wrapping to the first chapter,
                // until the position reaches the first start point again.
                while (foundHits < hitsToFind &&
                       (!reachedFileEnd || !(searchChapter == startChapter && searchOffset >= startOffset)))
                {
                    FoundMatch match = sw.FindNextMatch(seachPhrase);
                    lock (searchLock)
                    {
                        // A stop request ends the run here. The finally block still records the
                        // position and raises OnSearchEnd.
                        if (shouldStop)
                            return;
                    }
                    if (match == null)
                    {
                        // No further hit in this chapter. If the search has already wrapped and is
                        // back in the start chapter, the book is covered, and the offset is set to
                        // the start offset to mark completion.
                        if (reachedFileEnd && searchChapter == startChapter)
                        {
                            //searched around the whole book back to the start point
                            searchOffset = startOffset;
                            break;
                        }

                        // Otherwise moves on to the next chapter, or from the last chapter back to
                        // the first table-of-contents chapter, noting the wrap.
                        if (!searchChapter.IsLast)
                            searchChapter = searchChapter.GetNextFileChapter();
                        else
                        {
                            //reached epub end
                            reachedFileEnd = true;
                            searchChapter = epub.GetToc()[0];   //first book chapter
                        }

                        searchOffset = 0;

                        sw.MoveToPosition(searchChapter, searchOffset);
                    }
                    else
                    {
                        // Each new hit gets a book percentage when an estimator exists, is raised
                        // at once, and moves the resume point past itself.
                        foundHits++;
                        if (epub.Estimator != null)
                            match.PercentInBook = epub.Estimator.GetPercentForPosition(match.FoundIn, match.Offset);

                        FireSearchHit(match);

                        searchOffset = match.NextSearchStartPosition();
                        searchChapter = match.FoundIn;
                    }
                }

                // When the quota is filled, matches the worker found in the same text run but has
                // not returned yet are kept for the next Search call, unless a Reset happened
                // meanwhile.
                if (foundHits == hitsToFind)
                {
                    FoundMatch[] prevTagMatches = sw.GetPrevTagMatches();
                    lock (searchLock)
                    {
                        if (generation == resetCount)
                            foreach (var fm in prevTagMatches)
                                cachedMatches.Add(fm);
                    }
                }

            }
            catch (Exception)
            {
                // Any exception ends the run quietly. No hit is raised for it, but OnSearchEnd
                // still fires from the finally block.
                return;
            }
            finally
            {
                lock (searchLock)
                {
                    // Clearing the task reference lets the next Search call start a new task.
                    searchThread = null;
                    // The current position is saved even after a stop or an error, so the next
                    // Search resumes from here, unless a reset happened meanwhile.
                    if (generation == resetCount)
                    {
                        searchStartChapter = searchChapter;
                        searchStartOffset = searchOffset;
                        reachedEpubEnd = reachedFileEnd;
                    }
                }
                // True only when the run wrapped around and ended in the start chapter at or after
                // the start offset.
                searchedWholeBook = reachedFileEnd && searchChapter == startChapter && searchOffset >= startOffset;
                FireSearchEndEvent(searchedWholeBook);
            }
        }

        /// <summary>
        /// 终止搜索
        /// </summary>
        public void StopSearch()
        {
            lock (searchLock)
            {                
                // Only sets the flag. The task notices it after its next worker call, and not
                // while it replays cached hits.
                shouldStop = true;                
            }
        }

        /// <summary>
        /// 搜索的结束事件，在搜索终止，或者结束时发出。
        /// </summary>
        public event Action<bool> OnSearchEnd;
        private void FireSearchEndEvent(bool reachedEnd)
        {
            if (OnSearchEnd != null)
                OnSearchEnd(reachedEnd);
        }
        /// <summary>
        /// 搜索的结果事件，当搜索完成时，由此事件返回结果。
        /// </summary>
        public event Action<FoundMatch> OnSearchHit;
        private void FireSearchHit(FoundMatch match)
        {
            if (OnSearchHit != null)
                OnSearchHit(match);
        }
        /// <summary>
        /// Releases all resources.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
                return;
            isDisposed = true;
            // Handlers are cleared first and then a stop is requested. The running task itself is
            // not awaited.
            OnSearchHit = null;
            OnSearchEnd = null;
            StopSearch();
        }
    }
}
