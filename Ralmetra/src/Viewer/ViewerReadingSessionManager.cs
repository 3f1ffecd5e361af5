using System;
using System.Threading.Tasks;
using Ralmetra.Core.Comm.Unlimited;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Publications.Stats;
using Ralmetra.Mobile.Domain.Extensions;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Viewer
{
    /// <summary>
    /// One reading session of an ebook: the time spent on its pages (a page counts from
    /// MinTimeOnPage and at most MaxTimeOnPage) and the words read, with the regions read in this
    /// session and in the whole book. The session goes into the time stats (one record, finished
    /// when the session is) and its time into the book's time spent; progress is saved through the
    /// progress tracker. Progress may be reported once the book's reading time passes
    /// MinTimeSpent and the tracker agrees.
    /// </summary>
    public class ViewerReadingSessionManager : IViewerReadingSessionManager
    {
        public static readonly TimeSpan MinTimeOnPage = TimeSpan.FromSeconds(3);
        public static readonly TimeSpan MaxTimeOnPage = TimeSpan.FromMinutes(3);
        public static readonly TimeSpan MinTimeSpent = TimeSpan.FromSeconds(60);

        private readonly Guid _ebookLocalId;
        private readonly ILogService _logService;
        private readonly IRealmFactory _realmFactory;
        private readonly IViewerBookProgressTracker _progressTracker;

        private DateTimeOffset _startDate;
        private ReadRegions _sessionRegions = new ReadRegions();
        private ReadRegions _bookRegions = new ReadRegions();
        private Option<(short Index, int TotalWords)> _chapter;
        private int _prevPageWordCount;
        private Option<TextRegion> _pendingRegion;
        private int _savedSeconds;
        private Option<Guid> _timeStatsId;

        public ViewerReadingSessionManager(Guid ebookLocalId, ILogService logService, IRealmFactory realmFactory, IViewerBookProgressTracker viewerBookProgressTracker)
        {
            _ebookLocalId = ebookLocalId;
            _logService = logService ?? throw new ArgumentNullException(nameof(logService));
            _realmFactory = realmFactory ?? throw new ArgumentNullException(nameof(realmFactory));
            _progressTracker = viewerBookProgressTracker ?? throw new ArgumentNullException(nameof(viewerBookProgressTracker));
        }

        public TimeSpan CurrentSessionTimeSpent { get; private set; }
        public int CurrentSessionWordsRead { get; private set; }
        public bool IsStarted { get; private set; }

        /// <summary>
        /// Starts a new session: nothing counted yet, the book's regions read so far, the chapter
        /// entered before (if any) entered again.
        /// </summary>
        public Task StartMeasuringTime()
        {
            IsStarted = true;
            _startDate = DateTimeOffsetProvider.Now;
            CurrentSessionTimeSpent = TimeSpan.Zero;
            CurrentSessionWordsRead = 0;
            _prevPageWordCount = 0;
            _pendingRegion = Option.None<TextRegion>();
            _savedSeconds = 0;
            _timeStatsId = Option.None<Guid>();
            _sessionRegions = new ReadRegions();
            _bookRegions = new ReadRegions(_realmFactory.UseRepository<IReadRepository<IPublication>, Option<string>>(r =>
                r.GetById(_ebookLocalId).FlatMap(p => p.SerializedRegions)).ValueOr(string.Empty), false);
            _chapter.MatchSome(chapter => EnterRegions(chapter.Index, chapter.TotalWords));
            _progressTracker.Reset();
            _logService.Debug(this, $"Session of {_ebookLocalId} started");
            return Task.CompletedTask;
        }

        public void EnteredChapter(short chapterIndex, int totalWordCount)
        {
            if (_chapter.Exists(chapter => chapter.Index != chapterIndex))
            {
                // A page waiting to be marked read belongs to the chapter left.
                _pendingRegion = Option.None<TextRegion>();
            }

            _chapter = (chapterIndex, totalWordCount).Some();
            EnterRegions(chapterIndex, totalWordCount);
        }

        /// <summary>
        /// Counts a page: with rawValues the page passed was read for prevPageTime; otherwise the
        /// time belongs to the page shown before, whose words are counted now, and the page passed
        /// waits for the next call. Returns whether progress may be reported now.
        /// </summary>
        public Task<bool> UpdateWordCount(int firstWordIndex, int lastWordIndex, TimeSpan prevPageTime, bool rawValues)
        {
            var words = lastWordIndex - firstWordIndex + 1;
            if (words <= 0 || !IsStarted || !_chapter.HasValue)
            {
                return Task.FromResult(false);
            }

            var pageTime = prevPageTime > MaxTimeOnPage ? MaxTimeOnPage : prevPageTime;
            if (pageTime < MinTimeOnPage)
            {
                // Turned over without reading: only remembered as the page shown.
                _prevPageWordCount = words;
                if (!rawValues)
                {
                    _pendingRegion = new TextRegion(firstWordIndex, lastWordIndex).Some();
                }

                return Task.FromResult(false);
            }

            if (rawValues)
            {
                CurrentSessionWordsRead += words;
                MarkRead(firstWordIndex, lastWordIndex);
            }
            else
            {
                CurrentSessionWordsRead += _prevPageWordCount;
                _prevPageWordCount = words;
                _pendingRegion.MatchSome(region => MarkRead(region.FirstWord, region.LastWord));
                _pendingRegion = new TextRegion(firstWordIndex, lastWordIndex).Some();
            }

            CurrentSessionTimeSpent += pageTime;
            var bookSeconds = _realmFactory.UseRepository<IReadRepository<IPublication>, long>(r =>
                r.GetById(_ebookLocalId).Map(p => p.TotalTimeSpentSeconds).ValueOr(0));
            var readTime = TimeSpan.FromSeconds(bookSeconds - _savedSeconds) + CurrentSessionTimeSpent;
            return Task.FromResult(readTime > MinTimeSpent
                                   && _progressTracker.CheckProgress(_chapter.ValueOrFailure().Index, firstWordIndex, lastWordIndex, CurrentSessionTimeSpent));
        }

        /// <summary>
        /// Stores the session so far (from its first whole second): the book's time spent and
        /// regions read, the session's time stats record, and the progress.
        /// </summary>
        public Task UpdateReadingSession(int bookProgressPercent)
        {
            var seconds = (int)CurrentSessionTimeSpent.TotalSeconds;
            if (!IsStarted || seconds <= _savedSeconds)
            {
                return Task.CompletedTask;
            }

            var stored = _realmFactory.WithRealm(realm => _realmFactory.UseRepository<IReadRepository<IPublication>, Option<IPublication>>(realm, r => r.GetById(_ebookLocalId))
                .Filter(publication => !publication.IsManual)
                .Map(publication =>
                {
                    var added = seconds - _savedSeconds;
                    publication.UpdateTimeSpentSeconds(publication.TimeSpentSeconds + added);
                    publication.UpdateTotalTimeSpentSeconds(publication.TotalTimeSpentSeconds + added);
                    publication.UpdateSerializedRegions(_bookRegions.Serialize());
                    var stats = _realmFactory.UseRepository<ITimeStatsRepository, ITimeStats>(realm, r => _timeStatsId.FlatMap(r.GetById)
                        .ValueOr(() => r.Create(_startDate, seconds, false, _ebookLocalId)));
                    stats.Update(s =>
                    {
                        s.UpdateLengthInSeconds(seconds);
                        s.UpdateWordCount(CurrentSessionWordsRead.Some());
                        s.UpdateSerializedRegions(_sessionRegions.Serialize());
                    });
                    return stats.LocalId;
                }));
            if (!stored.HasValue)
            {
                return Task.CompletedTask;
            }

            _timeStatsId = stored;
            _savedSeconds = seconds;
            _progressTracker.SaveProgress(bookProgressPercent);
            return Task.CompletedTask;
        }

        public async Task FinishReadingSession(int bookProgressPercent)
        {
            if (!IsStarted)
            {
                _logService.Warning(this, "Session finished but not started");
                return;
            }

            await UpdateReadingSession(bookProgressPercent);
            _timeStatsId.MatchSome(id => _realmFactory.UseRepository<ITimeStatsRepository>(r => r.GetById(id).MatchSome(stats => stats.UpdateIsFinished(true))));
            IsStarted = false;
            _logService.Debug(this, $"Session of {_ebookLocalId} finished: {CurrentSessionTimeSpent}, {CurrentSessionWordsRead} words");
        }

        private void EnterRegions(short chapterIndex, int totalWordCount)
        {
            _sessionRegions.EnteredChapter(chapterIndex, totalWordCount);
            _bookRegions.EnteredChapter(chapterIndex, totalWordCount);
        }

        private void MarkRead(int firstWordIndex, int lastWordIndex)
        {
            _sessionRegions.ReadWords(firstWordIndex, lastWordIndex, true);
            _bookRegions.ReadWords(firstWordIndex, lastWordIndex, true);
        }
    }
}
