using System;
using System.Collections.Generic;
using System.Threading;
using Majestic12;

namespace Ralmetra.Core.Epub.Reader.Search
{
    /// <summary>
    /// Wyszukiwanie tekstu w książce.
    /// </summary>
    public class EpubTextFinder : IDisposable
    {
        private readonly Container.EpubContainer epub;
        /// <summary>
        /// These are hits found past the requested count in the last pass. The next Search reports
        /// them first.
        /// </summary>
        private List<FoundMatch> cachedMatches = new List<FoundMatch>();

        private Container.Chapter searchStartChapter;
        private int searchStartOffset;
        private Container.Chapter firstEverStartPoint;
        private int firstEverStartOffset;
        private Thread searchThread;
        private string phrase;
        private int hitsToFind;
        private bool reachedEpubEnd, shouldStop;
        private int resetCount;
        private volatile bool isDisposed;
        private readonly object searchLock = new object();

        /// <summary>
        /// Tworzy obiekt dla podanej książki.
        /// </summary>
        public EpubTextFinder(Container.EpubContainer epub)
        {
            this.epub = epub;
        }

        /// <summary>Usuwa cache'owane trafienia z wyszukiwania.</summary>
        public void Reset()
        {
            // StopSearch only sets a flag, so a running thread does not write its end position
            // back after Reset.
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

        /// <summary>Gets true when last search pass reached the end of the book.</summary>
        public bool SearchedWholeBook { get { lock (searchLock) return reachedEpubEnd; } }

        /// <summary>Gets current search phrase.</summary>
        public string CurrentSearchPhrase { get { lock (searchLock) return phrase; } }

        /// <summary>
        /// Rozpoczyna wyszukiwanie w tle, zaczynając od pierwszego rozdziału i kontynuuje, dopuki nie skończą się rozdziały lub nie wyszukana zostanie podana liczba wystąpień.
        /// <para>Jeśli wyszukiwanie aktualnie trwa, nie jest podejmowane żadne działanie. Pierwsze znalezione dopasowania podawane do {@link #OnSearchHit}</para>
        /// </summary>
        public void Search(string phrase, int maxHits)
        {
            lock (searchLock)
            {
                // Only one search thread runs at a time. A second call while one is running is
                // ignored, including a new phrase.
                if (searchThread != null)
                    return;

                this.phrase = phrase;
                hitsToFind = maxHits;
                shouldStop = false;
                if (searchStartChapter == null)
                {
                    var toc = epub.GetToc();
                    // A book without chapters starts no thread and fires no end event.
                    if (toc.Length == 0) return;
                    searchStartChapter = toc[0];
                    firstEverStartPoint = toc[0];
                    firstEverStartOffset = 0;
                }
                searchThread = new Thread(Find);
                searchThread.Name = "EpubSearch";
                searchThread.IsBackground = true;
                searchThread.Start();
            }
        }

        /// <summary>
        /// Rozpoczyna wyszukiwanie w tle, zaczynając od pierwszego rozdziału i kontynuuje, dopuki nie skończą się rozdziały lub nie wyszukana zostanie podana liczba wystąpień.
        /// <para>Jeśli wyszukiwanie aktualnie trwa lub nie ma frazy, nie jest podejmowane żadne działanie. Pierwsze znalezione dopasowania podawane do {@link #OnSearchHit}</para>
        /// </summary>
        public void Search(int maxHits)
        {
            // The phrase is read without the lock.
            if (string.IsNullOrEmpty(phrase))
                return;
            Search(phrase, maxHits);
        }

        private void Find()
        {
            // spójrz trochę kodu w dół i zobacz komentarze do bloku try-catch

            #region zmienne lokalne
            // kopie zmiennych, zapisywane z powrotem w bloku finally
            string currPhrase;
            Container.Chapter currSearchStartChapter;
            int currSearchStartOffset;

            bool currReachedEpubEnd;
            Container.Chapter currFirstEverStartPoint;
            int currFirstEverStartOffset;
            int currResetCount;

            // inicjalizuj kopie zmiennych (w bloku lock)
            lock (searchLock)
            {
                // Copies are taken so the search runs outside the lock, and they are written back
                // in finally.
                currPhrase = phrase;
                currSearchStartChapter = searchStartChapter;
                currSearchStartOffset = searchStartOffset;

                currFirstEverStartPoint = firstEverStartPoint;
                currFirstEverStartOffset = firstEverStartOffset;
                currReachedEpubEnd = reachedEpubEnd;
                currResetCount = resetCount;
            }
            #endregion

            bool reachedEnd = false;
            try
            {
                if (string.IsNullOrEmpty(currPhrase))
                    return;

                int hitCountInThisPass = 0;
                List<FoundMatch> hitsStartingFromZero = new List<FoundMatch>();

                lock (searchLock)
                {
                    // Cached hits count against hitsToFind before any new scan.
                    while (hitsToFind > 0 && cachedMatches.Count > 0)
                    {
                        FoundMatch m = cachedMatches[0];
                        cachedMatches.RemoveAt(0);
                        hitsToFind--;
                        hitsStartingFromZero.Add(m);
                    }
                }
                // The hits are reported outside the lock, so handlers can call back into this
                // object without deadlocking.
                foreach (FoundMatch match in hitsStartingFromZero)
                {
                    match.PercentInBook = epub.Estimator.GetPercentForPosition(match.FoundIn, match.Offset);
                    FireSearchHit(match);
                    currSearchStartOffset = match.NextSearchStartPosition();
                    currSearchStartChapter = match.FoundIn;
                }

                SearchWorker worker = new SearchWorker(currSearchStartChapter, currSearchStartOffset);
                // The loop runs until the quota is met or, after wrapping past the end, it reaches
                // the first start point again.
                while (hitCountInThisPass < hitsToFind && (!currReachedEpubEnd || (currSearchStartChapter != currFirstEverStartPoint || currSearchStartOffset < currFirstEverStartOffset)))
                {
                    FoundMatch match = worker.FindNextMatch(currPhrase);

                    // The stop flag is checked after each worker step, so a stop takes effect
                    // within one chunk.
                    lock (searchLock)
                        if (shouldStop) return;

                    if (match == null)
                    {
                        if (!currSearchStartChapter.IsLast)
                            currSearchStartChapter = currSearchStartChapter.GetNextFileChapter();
                        else
                        {
                            currReachedEpubEnd = true;
                            // Reaching the last chapter wraps the search back to the first TOC
                            // entry.
                            currSearchStartChapter = epub.GetToc()[0];
                        }

                        currSearchStartOffset = 0;
                        worker.MoveToPosition(currSearchStartChapter, currSearchStartOffset);
                    }
                    else
                    {
                        hitCountInThisPass++;
                        match.PercentInBook = epub.Estimator.GetPercentForPosition(match.FoundIn, match.Offset);
                        FireSearchHit(match);
                        currSearchStartOffset = match.NextSearchStartPosition();
                        currSearchStartChapter = match.FoundIn;
                    }
                }

                // Extra hits from the last chunk are kept for later, so they are not lost when the
                // quota cuts a pass short.
                if (hitCountInThisPass == hitsToFind)
                {
                    FoundMatch[] matches = worker.GetPrevTagMatches();
                    lock (searchLock)
                        if (currResetCount == resetCount)
                            foreach (FoundMatch m in matches)
                                cachedMatches.Add(m);
                }
            }
            catch (ThreadAbortException)
            {
                // Nie chcę wychodzić do warstwy natywnej, bo to może ukatrupić apkę!!
                // Jeszcze raz odwołuję się do epuba, synchronizując dostęp przez lock()
                // i po wszystkim wychodzę z funkcji.
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (searchLock)
                {
                    // Clearing this lets the next Search start a thread. It always runs, even
                    // after an exception.
                    searchThread = null;
                    if (currResetCount == resetCount)
                    {
                        searchStartChapter = currSearchStartChapter;
                        searchStartOffset = currSearchStartOffset;
                        reachedEpubEnd = currReachedEpubEnd;
                    }
                }
                // The end event fires on every exit, including a stop or an error.
                reachedEnd = currReachedEpubEnd && currSearchStartChapter == currFirstEverStartPoint && currSearchStartOffset >= currFirstEverStartOffset;
                FireSearchEndEvent(reachedEnd);
            }
        }

        /// <summary>Zatrzymuje aktualne wyszukiwanie.</summary>
        public void StopSearch()
        {
            lock (searchLock)
            {
                // Only a flag is set, and the thread notices it at its next check.
                shouldStop = true;
            }
        }

        /// <summary>Zdarzenie wyszukiwania.</summary>
        public event Action<bool> OnSearchEnd;
        private void FireSearchEndEvent(bool reachedEnd) { var h = OnSearchEnd; if (h != null) h(reachedEnd); }

        /// <summary>Zdarzenie wyszukiwania.</summary>
        public event Action<FoundMatch> OnSearchHit;
        private void FireSearchHit(FoundMatch match) { var h = OnSearchHit; if (h != null) h(match); }

        /// <summary>Usuwa obiekt z pamięci. Przy niewłaściwym używaniu może sprowdzić w środowiskach gzie nie ma GC, poza tym lepiej jest używać <see cref="Reset">Reset</see></summary>
        public void Dispose()
        {
            // A second call to Dispose does nothing.
            if (isDisposed)
                return;
            isDisposed = true;

            // The handlers are cleared before stopping, so a pass that is still running reports
            // nothing more.
            OnSearchHit = null;
            OnSearchEnd = null;
            StopSearch();
        }
    }

}
