/*
 * Reads, totals and updates reading and listening time records through a repository resolved from
 * the container for a given Realm. Unsent records are split into ones worth sending and ones that
 * are marked sent at once. Unfinished records are closed unless they belong to the currently
 * playing document or audio. Totals, words-per-minute averages, per-day breakdowns and
 * reading-time estimates all sum LengthInSeconds, or length times word count, over day-aligned
 * date ranges. Audio sessions are saved by updating an existing record or creating a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Comm.Unlimited;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Publications.Stats;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.IoC;
using Optional;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Mobile.Domain.Publications;

public class TimeStatsService : ITimeStatsService
{
    private const double SecondsInMinute = 60.0;
    private const int NoOfDaysForOneWeek = 7;
    private const int TimeToReadMinutesThreshold = 5;

    /// <summary>
    /// The repository is bound to the Realm passed in, so every query and write in this service
    /// goes through that Realm instance.
    /// </summary>
    public TimeStatsService(Realm realm)
    {
        Repository = IoCContainer.Instance.Resolve<ITimeStatsRepository, Realm>(realm);
    }

    /// <summary>
    /// Records rejected by ShouldSendStat are marked as sent here, so they are not fetched again.
    /// Records that pass are returned still unmarked and stay that way until MarkStatsAsSend is
    /// called for them.
    /// </summary>
    public IEnumerable<ITimeStats> GetNotSendStats()
    {
        (var sendStats, var notSendStats) = FilterStats(Repository.GetNotSendStats());

        Repository.MarkStatsAsSend(notSendStats);

        return sendStats;
    }

    public void MarkStatsAsSend(IEnumerable<ITimeStats> stats)
    {
        Repository.MarkStatsAsSend(stats);
    }

    /// <summary>
    /// When the merged option holds a (document id, audio id) pair, a record is left open if its
    /// publication is the playing document or its audiobook id equals the playing audio id. With no
    /// pair, every unfinished record is marked finished.
    /// </summary>
    public void FinishBrokenStats(Option<Guid> playingDocumentId, Option<Guid> playingAudioId)
    {
        var stats = Repository.GetNotFinishedStats();
        var notFinishedStats = new List<ITimeStats>();
        playingDocumentId.Merge(playingAudioId)
            .Match(audioIds =>
                {
                    var (documentId, audioId) = audioIds;
                    this.LogDebug($"FinishBrokenStats: There is active player. Document id: {documentId}, audio id: {audioId}.");
                    foreach (var stat in stats)
                    {
                        // A document match clears canAdd. Otherwise a present audiobook id alone
                        // decides, so a record for another document whose AudiobookId equals
                        // audioId is still skipped.
                        var canAdd = stat.Publication.LocalId != documentId;
                        if (canAdd)
                        {
                            stat.Publication.AudiobookId.MatchSome(audiobookId => canAdd = audiobookId != audioId);
                        }

                        if (canAdd)
                        {
                            notFinishedStats.Add(stat);
                        }
                    }
                },
                () =>
                {
                    this.LogDebug("FinishBrokenStats: There is no active player.");
                    foreach (var stat in stats)
                    {
                        notFinishedStats.Add(stat);
                    }
                });

        Repository.MarkStatsAsFinished(notFinishedStats);
        this.LogDebug($"FinishBrokenStats: {notFinishedStats.Count} not finished stats marked as finished.");
    }

    /// <summary>
    /// The start is DayBeginning of the time numberOfDays ago and the end is DayEnding of now. A
    /// value of 0 therefore spans the single day containing now.
    /// </summary>
    public IEnumerable<ITimeStats> StatsForLastDays(uint numberOfDays)
    {
        var startTimeFilter = DateTimeOffsetProvider.Now.Subtract(TimeSpan.FromDays(numberOfDays)).DayBeginning();
        var endTimeFilter = DateTimeOffsetProvider.Now.DayEnding();
        var dateRange = new DateRange(startTimeFilter, endTimeFilter);
        return Repository.GetStatsBetween(dateRange);
    }

    /// <summary>
    /// The result is sum(length × words) / sum(length²) × 60. For example, one 120 s session with
    /// 240 words gives 28800 / 14400 × 60 = 120. A squared-length sum below 1, such as no sessions
    /// at all, returns 0 instead of dividing.
    /// </summary>
    public double GetLatestAverageWordsPerMinute(int periodDays)
    {
        double timeWeighted = GetLatestTimeWeighted(periodDays);
        if (timeWeighted < 1)
        {
            return 0;
        }

        return GetLatestWordTimeProduct(periodDays) / timeWeighted * SecondsInMinute;
    }

    public double GetLatestTimeWeighted(int periodDays)
    {
        return GetTimeStatsForDaysPeriod(periodDays)
                .Sum(stat => Math.Pow(stat.LengthInSeconds, 2));
    }

    public TimeSpan GetLatestTotalTime(int periodDays)
    {
        return TimeSpan.FromSeconds(
            GetTimeStatsForDaysPeriod(periodDays)
                .Sum(stat => stat.LengthInSeconds));
    }

    /// <summary>
    /// Records without a word count add 0, because ValueOrDefault yields the type's default value.
    /// </summary>
    public double GetLatestWordTimeProduct(int periodDays)
    {
        return GetTimeStatsForDaysPeriod(periodDays)
            .Sum(stat => stat.LengthInSeconds * stat.WordCount.ValueOrDefault());
    }

    /// <summary>
    /// Consts.WordsPerPage is the per-minute rate until last week's total plus the current session
    /// exceeds 5 minutes. Past that, a running session's own rate is blended with WordsPerPage,
    /// weighted by seconds. For example, with 600 s this week and a 300 s session of 600 words, the
    /// session rate is 120 and the blend is (WordsPerPage × 600 + 120 × 300) / 900. With no session
    /// time, the weekly GetLatestAverageWordsPerMinute is used instead. Any rate below 1 falls back
    /// to WordsPerPage.
    /// </summary>
    public TimeSpan GetTimeToRead(int wordCount, TimeSpan currentSessionTime, int currentSessionWordsRead)
    {
        var averageSessionWords = Consts.WordsPerPage;
        var currentTotalSeconds = GetLatestTotalTime(NoOfDaysForOneWeek).TotalSeconds;
        var currentSessionTotalSeconds = currentSessionTime.TotalSeconds;

        if (currentTotalSeconds + currentSessionTotalSeconds > TimeSpan.FromMinutes(TimeToReadMinutesThreshold).TotalSeconds)
        {
            if (currentSessionTotalSeconds > 0)
            {
                var sessionDesity = currentSessionWordsRead / (currentSessionTotalSeconds / TimeSpan.FromMinutes(1).TotalSeconds);
                averageSessionWords = ((averageSessionWords * currentTotalSeconds) + (sessionDesity * currentSessionTotalSeconds)) / (currentSessionTotalSeconds + currentTotalSeconds);
            }
            else
            {
                averageSessionWords = GetLatestAverageWordsPerMinute(NoOfDaysForOneWeek);
            }

            if (averageSessionWords < 1)
            {
                averageSessionWords = Consts.WordsPerPage;
            }
        }

        return TimeSpan.FromMinutes(wordCount / averageSessionWords);
    }

    /// <summary>
    /// A known TimeStatsId loads that record, or creates one with only start time and length if it
    /// no longer exists. No id creates one with true and the publication id as extra arguments.
    /// Either way, length, word count, serialized regions and the finished flag are then written in
    /// one Update call, and the record's LocalId is returned.
    /// </summary>
    public Guid StoreAudioStats(AudioTimeStats stats)
    {
        if (stats == null)
        {
            throw new ArgumentNullException(nameof(stats));
        }

        var tsd = stats.TimeStatsId.Match(id =>
                {
                    var existingTimeStatsModelOption = Repository.GetById(id);
                    return existingTimeStatsModelOption.ValueOr(() => Repository.Create(stats.StartListenTime, stats.LengthInSeconds));
                },
                () => Repository.Create(stats.StartListenTime, stats.LengthInSeconds, true, stats.PublicationId));

        tsd.Update(ts =>
        {
            ts.UpdateLengthInSeconds(stats.LengthInSeconds);
            ts.UpdateWordCount(stats.WordCount.Some());
            ts.UpdateSerializedRegions(stats.ReadRegions.Serialize());
            ts.UpdateIsFinished(stats.IsFinished);
        });

        return tsd.LocalId;
    }

    private ITimeStatsRepository Repository { get; }

    /// <summary>
    /// Adds sessions started today to the after-midnight part of yesterday's sessions. For example,
    /// a session that started at 23:50 yesterday and lasted 1200 s contributes 600 s. The sum is
    /// rounded up to whole minutes, so 61 s gives 2.
    /// </summary>
    public int TodaySessionsLengthInMinutes()
    {
        var todayBeginning = DateTimeOffsetProvider.Now.DayBeginning();
        var yesterday = DateTimeOffsetProvider.Now.Subtract(TimeSpan.FromDays(1));
        var yesterdayDateRange = new DateRange(yesterday.DayBeginning(), yesterday.DayEnding());
        var fromYesterdayDurationToToday = Repository.GetStatsBetween(yesterdayDateRange)
            .Select(x => x.LocalStartTime.ToLocalTime().AddSeconds(x.LengthInSeconds).Subtract(todayBeginning).TotalSeconds)
            .Where(x => x > 0)
            .Sum();
        var todayStatsDurationSum = StatsForLastDays(0).ToList().Sum(x => x.LengthInSeconds);
        return (int)Math.Ceiling((todayStatsDurationSum + fromYesterdayDurationToToday) / SecondsInMinute);
    }

    /// <summary>
    /// Sums StatsForLastDays(7) and rounds up to whole minutes, so any partial minute counts as
    /// one.
    /// </summary>
    public int WeekSessionsLengthInMinutes()
    {
        return (int)Math.Ceiling(StatsForLastDays(NoOfDaysForOneWeek).ToList().Sum(x => x.LengthInSeconds) /
                                 SecondsInMinute);
    }

    /// <summary>
    /// Returns seconds per day keyed by day offset from today: 0 is today, -1 yesterday, and so on.
    /// The entries are inserted in descending key order.
    /// </summary>
    public IReadOnlyDictionary<int, double> StatsForPeriod(uint numberOfDays)
    {
        // We need to take 1 more day for stats from yesterday session.
        var timeStats = StatsForLastDays(numberOfDays + 1).ToList();
        var dictTimeStats = new Dictionary<int, double>();
        var todayBeginning = DateTimeOffsetProvider.Now;

        // Each session is split at the midnight after its start. The time before midnight counts
        // for its start day, but only while the offset's magnitude is at most numberOfDays. The
        // time after midnight counts for the next day. For example, with numberOfDays 1, a 3600 s
        // session starting at 23:30 two days ago has its offset -2 part dropped and adds 1800 s to
        // -1.
        foreach (var stats in timeStats)
        {
            var startDateBeginning = stats.LocalStartTime.ToLocalTime().DayBeginning();
            var startDateOffset = (int)Math.Floor(startDateBeginning.Subtract(todayBeginning.DayBeginning()).TotalDays);
            var secondDayQty = 0.0;
            var firstDayQty = 0.0;
            var nextDayBegginning = stats.LocalStartTime.ToLocalTime().AddDays(1).DayBeginning();

            var secondsInSecondDay = stats.LocalStartTime.ToLocalTime().AddSeconds(stats.LengthInSeconds).Subtract(nextDayBegginning).TotalSeconds;
            if (secondsInSecondDay > 0)
            {
                secondDayQty = secondsInSecondDay;
                firstDayQty = stats.LengthInSeconds - secondsInSecondDay;
            }
            else
            {
                firstDayQty = stats.LengthInSeconds;
            }

            if (firstDayQty > 0 && numberOfDays >= Math.Abs(startDateOffset))
            {
                dictTimeStats.InsertOrUpdate(startDateOffset, firstDayQty, (curr, newValue) => curr + newValue);
            }

            if (secondDayQty > 0)
            {
                dictTimeStats.InsertOrUpdate(startDateOffset + 1, secondDayQty, (curr, newValue) => curr + newValue);
            }
        }

        return dictTimeStats.OrderByDescending(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
    }

    /// <summary>
    /// The start is midnight of periodDays ago, found by subtracting the time-of-day fields, and
    /// the end is the current moment. Both bounds read DateTimeOffset.Now directly rather than
    /// DateTimeOffsetProvider.
    /// </summary>
    private IEnumerable<ITimeStats> GetTimeStatsForDaysPeriod(int periodDays)
    {
        var startTime = DateTimeOffset.Now.Subtract(TimeSpan.FromDays(periodDays));
        startTime = startTime.AddHours(-startTime.Hour)
            .AddMinutes(-startTime.Minute)
            .AddSeconds(-startTime.Second)
            .AddMilliseconds(-startTime.Millisecond);
        var endTime = DateTimeOffset.Now;
        var dateRange = new DateRange(startTime, endTime);

        return Repository.GetStatsBetween(dateRange);
    }

    private static (IEnumerable<ITimeStats> sendStats, IEnumerable<ITimeStats> notSendStats) FilterStats(IEnumerable<ITimeStats> stats)
    {
        var filteredOutStats = new List<ITimeStats>();
        var statsToSend = new List<ITimeStats>();
        foreach (var timeStats in stats)
        {
            if (ShouldSendStat(timeStats))
            {
                statsToSend.Add(timeStats);
            }
            else
            {
                filteredOutStats.Add(timeStats);
            }
        }

        return (statsToSend, filteredOutStats);
    }

    /// <summary>
    /// A record is sent only if it lasts at most 43200 seconds and has a publication that is not
    /// local-only, a sample or manual.
    /// </summary>
    private static bool ShouldSendStat(ITimeStats timeStats)
    {
        if (timeStats.LengthInSeconds > 43200)
        {
            return false;
        }

        if (timeStats.Publication == null || timeStats.Publication.IsLocalOnly || timeStats.Publication.IsSample || 
            timeStats.Publication.IsManual)
        {
            return false;
        }

        return true;
    }
}
