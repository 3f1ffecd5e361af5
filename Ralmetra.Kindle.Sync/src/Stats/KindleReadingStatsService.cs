/*
 * Gathers reading progress for downloaded publications from the Kindle device. Without a device
 * root path in settings, CollectReadingStats returns an empty list. For each downloaded
 * publication with a non-zero text length, it asks the device for a reading location and converts
 * the furthest point to a percent through GetReadBookData. It keeps only entries that pass
 * CanBeSendInStats. Any exception is logged and swallowed, which ends the loop, and the caller
 * gets whatever was collected before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Kindle.Sync.Stats;


public class KindleReadingStatsService : IKindleReadingStatsService
{
    private readonly IKindleRealmFactory _kindleRealmFactory;
    private readonly IKindleDevice _kindleDevice;

    public KindleReadingStatsService(IContainer container)
    {
        if (container == null) throw new ArgumentNullException(nameof(container));
        _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
        _kindleDevice = container.Resolve<IKindleDevice>();
    }

    public IList<ReadBookData> CollectReadingStats()
    {
        var readingStats = new List<ReadBookData>();
        GetKindleRootPath().MatchSome(rootPath =>
        {
            try
            {
                _kindleRealmFactory.UseRepository<IKindlePublicationRepository>(repo =>
                {
                    var allPublications = repo.GetAllDownloadedPublications().ToList();
                    
                    this.LogDebug($"{nameof(CollectReadingStats)} collecting reading stats for: {allPublications.Count}");

                    foreach (var publication in allPublications)
                    {
                        // Skipping a missing or zero Mobi6TextLength keeps ToPercentOf from
                        // dividing by zero.
                        if (publication.Mobi6TextLength.ValueOr(0) == 0)
                        {
                            continue;
                        }

                        this.LogDebug($"{nameof(CollectReadingStats)} Getting stats for publication with id: {publication.RemoteId}");

                        _kindleDevice.GetReadingStats(rootPath, publication.RemoteId).MatchSome(readLocation =>
                        {
                            // A furthest point of zero or less is ignored, since ReadBookData
                            // requires a positive point.
                            if (readLocation.FurthestReadingPoint <= 0)
                            {
                                return;
                            }

                            var readBookData = GetReadBookData(readLocation, publication);
                            
                            // Only forward progress is kept. An entry whose previous percent is at
                            // or above the current one is dropped; an entry with no previous
                            // percent passes.
                            if (!readBookData.CanBeSendInStats())
                            {
                                return;
                            }

                            readingStats.Add(readBookData);
                        });
                    }
                });
            }
            catch (Exception e)
            {
                this.LogDebug("Error in CollectReadingStats method. " + e.Message);
            }
        });
        return readingStats;
    }
    
    /// <summary>
    /// The current point and the stored last furthest point are both converted to percents of the
    /// same text length, so they compare on one scale. The ReadBookData constructor throws if a
    /// percent falls outside 0..100 or the word count is not positive. The caller's catch then
    /// stops collection for all remaining publications.
    /// </summary>
    private ReadBookData GetReadBookData(ReadLocation readLocation, IKindlePublication publication)
    {
        var totalLength = publication.Mobi6TextLength.ValueOr(0);
        var currUserFurthestPercent = ToPercentOf(readLocation.FurthestReadingPoint, totalLength);
        Option<int> prevUserFurthestPercent = publication.LastFurthestReadingPoint.Map(l => ToPercentOf(l, totalLength));
        
        this.LogDebug($"{nameof(GetReadBookData)} prev: {prevUserFurthestPercent}%, " +
                      $"current: {currUserFurthestPercent}%");
        this.LogDebug($"{nameof(GetReadBookData)} position " +
                      $"prev: {publication.LastFurthestReadingPoint}, " +
                      $"current: {readLocation.FurthestReadingPoint}");

        return new ReadBookData(
            publication.RemoteId,
            publication.LocalId,
            currUserFurthestPercent,
            prevUserFurthestPercent,
            publication.WordsCount,
            readLocation.FurthestReadingPoint);
    }
    
    private Option<string> GetKindleRootPath()
        => _kindleRealmFactory.UseRepository<IKindleSettingsRepository, Option<string>>(
            repo => repo.KindleConfig.DeviceRootPath);

    /// <summary>
    /// Rounds half away from zero. For example, point 1234 of length 2000 gives 61.7, which becomes
    /// 62; point 1250 of 2000 gives 62.5, which becomes 63.
    /// </summary>
    private static int ToPercentOf(long readingPoint, long totalLength)
    {
        return (int)Math.Round(100.0 * readingPoint / totalLength, MidpointRounding.AwayFromZero);
    }
}
