/*
 * Saves one audio listening session as a TimeStatsInfo record, creating the record on the first
 * save and updating it afterward.
 */
using System.Reactive;
using Ralmetra.Core.Comm.Unlimited;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Reporting;
using Ralmetra.Reader.Db.Documents;
using VersionInfo = Ralmetra.Reader.Db.Documents.VersionInfo;

namespace Ralmetra.Mobile.Shared
{
    internal class TimeStatsService : ITimeStatsService
    {
        public void SaveAudioStats(TimeStats stats)
        {
            TimeStatsInfo timeStats;
            // Id 0 marks a session not stored yet. A first call with Id 0 creates a record, saves
            // it and copies its new Id back, so the next call with that Id loads and overwrites
            // the same record.
            if (stats.Id == 0)
            {
                timeStats =
                    DocObjectsFactory.CreateTimeStatsInfo(stats.StartListenTime, stats.Document.VersionInfo as VersionInfo);
            }
            else
            {
                // If no record exists for a nonzero Id, a fresh record is created from the
                // session's start time instead.
                timeStats = TimeStatsInfo.GetTimeStatsInfo(stats.Id) ??
                            DocObjectsFactory.CreateTimeStatsInfo(stats.StartListenTime, stats.Document.VersionInfo as VersionInfo);
            }
            timeStats.ReadTimeSeconds = stats.ReadTimeSeconds;
            timeStats.WordCount = stats.WordCount;
            // The cast throws InvalidCastException unless Regions returns an IReadRegions, as
            // ReadRegionsWrapper does.
            timeStats.ReadRegions = (IReadRegions) stats.ReadRegions.Regions;
            timeStats.IsAudio = true;
            timeStats.WasListen = true;
            timeStats.IsFinished = stats.IsFinished;
            timeStats.save();
            if (stats.Id == 0)
            {
                stats.Id = timeStats.Id;
            }
        }
    }
}
