/*
 * Keeps reading and listening time statistics. It hands back statistics not yet sent and marks
 * them sent, and finishes broken entries given the optional ids of the document and audio now
 * playing. It also stores audio statistics and gives figures over recent days: words per minute,
 * weighted time, total time, today's and this week's session minutes, and estimated time to read a
 * word count.
 */
using System;
using System.Reactive;
using System.Collections.Generic;
using Optional;
using Ralmetra.Mobile.Db.Publications.Stats;

namespace Ralmetra.Mobile.Domain.Publications
{
    public interface ITimeStatsService
    {
        IEnumerable<ITimeStats> GetNotSendStats();
        void MarkStatsAsSend(IEnumerable<ITimeStats> stats);
        void FinishBrokenStats(Option<Guid> playingDocumentId, Option<Guid> playingAudioId);
        IEnumerable<ITimeStats> StatsForLastDays(uint numberOfDays);
        double GetLatestAverageWordsPerMinute(int periodDays);
        double GetLatestTimeWeighted(int periodDays);
        TimeSpan GetLatestTotalTime(int periodDays);
        double GetLatestWordTimeProduct(int periodDays);
        TimeSpan GetTimeToRead(int wordCount, TimeSpan currentSessionTime, int currentSessionWordsRead);
        Guid StoreAudioStats(AudioTimeStats stats);
        int TodaySessionsLengthInMinutes();
        int WeekSessionsLengthInMinutes();
        IReadOnlyDictionary<int, double> StatsForPeriod(uint numberOfDays);
    }
}
