using System;
using Ralmetra.Core.Comm.Unlimited;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;

namespace Ralmetra.Viewer
{
    /// <summary>
    /// Lets progress be reported only after continuous reading: more than 200 words (and more than
    /// one page) read in a row, in a session longer than five minimum page times. Progress only
    /// grows; at 95% or more the book counts as read when its total reading time passes the
    /// estimated time to read it (its pages at 200 words each, 300 words a minute, times 0.8), so
    /// skimming to the end does not finish it.
    /// </summary>
    public class ViewerBookProgressTracker : IViewerBookProgressTracker
    {
        public const int FinishedPercent = 95;
        private const int MinWordsForProgress = 200;
        private const double WordsPerRalmetraPage = 200d;
        private const double WordsPerMinute = 300d;
        private const double ReadingTimeFactor = 0.8;

        private readonly Guid _ebookLocalId;
        private readonly IRealmFactory _realmFactory;

        public ViewerBookProgressTracker(Guid ebookLocalId, IRealmFactory realmFactory)
        {
            _ebookLocalId = ebookLocalId;
            _realmFactory = realmFactory ?? throw new ArgumentNullException(nameof(realmFactory));
            EstimatedMinTimeToReadWholeBook = _realmFactory.UseRepository<IReadRepository<IPublication>, Option<TimeSpan>>(r => r.GetById(_ebookLocalId)
                .FlatMap(publication => (publication as IEbook).SomeNotNull())
                .Filter(ebook => ebook.TotalRalmetraPages > 0)
                .Map(ebook => TimeSpan.FromMinutes(ebook.TotalRalmetraPages * WordsPerRalmetraPage / WordsPerMinute * ReadingTimeFactor)));
        }

        public TimeSpan MinTimeToStartProgressTracking { get; } = TimeSpan.FromTicks(ViewerReadingSessionManager.MinTimeOnPage.Ticks * 5);
        public int ConsecutiveWordsRead { get; private set; }
        public Option<int> LastChapterIndex { get; private set; }
        public Option<TextRegion> LastReportedRegion { get; private set; }
        public Option<TimeSpan> EstimatedMinTimeToReadWholeBook { get; }

        public bool CheckProgress(int chapterIndex, int firstWordIndex, int lastWordIndex, TimeSpan currSessionReadTime)
        {
            if (!LastReportedRegion.HasValue)
            {
                // The first page only sets where reading starts.
                var first = new TextRegion(firstWordIndex, lastWordIndex);
                LastReportedRegion = first.Some();
                ConsecutiveWordsRead = first.WordCount;
                LastChapterIndex = chapterIndex.Some();
                return false;
            }

            // Widened by a word on each side, so that the next page touches the last one.
            var region = new TextRegion(Math.Max(0, firstWordIndex - 1), lastWordIndex + 1);
            var continues = LastReportedRegion.Exists(last => region.IntersectsWith(last))
                            || (LastChapterIndex.Exists(last => chapterIndex == last + 1) && firstWordIndex == 0);
            ConsecutiveWordsRead = continues ? ConsecutiveWordsRead + region.WordCount : region.WordCount;
            LastReportedRegion = region.Some();
            LastChapterIndex = chapterIndex.Some();

            return ConsecutiveWordsRead > Math.Max(MinWordsForProgress, region.WordCount + 1)
                   && currSessionReadTime > MinTimeToStartProgressTracking;
        }

        public void Reset()
        {
            LastReportedRegion = Option.None<TextRegion>();
            LastChapterIndex = Option.None<int>();
            ConsecutiveWordsRead = 0;
        }

        public void SaveProgress(int percent) => _realmFactory.WithRealm(realm =>
            _realmFactory.UseRepository<IReadRepository<IPublication>, Option<IPublication>>(realm, r => r.GetById(_ebookLocalId))
                .Filter(publication => percent > publication.Progress)
                .MatchSome(publication =>
                {
                    publication.UpdateProgress(percent);
                    if (percent >= FinishedPercent
                        && publication.TotalTimeSpentSeconds > EstimatedMinTimeToReadWholeBook.ValueOr(TimeSpan.Zero).TotalSeconds)
                    {
                        _realmFactory.UseRepository<IPublicationWriteRepository>(realm, r => r.MarkAsRead(publication));
                    }
                }));
    }
}
