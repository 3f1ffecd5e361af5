using System;
using System.Linq;
using System.Reactive;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Handlers.Migration
{
    /// <summary>
    /// Time stats brought over from the old database (ImportTimeStats files each session under the
    /// publication of its old version) can sit on the wrong part of a synchrobook: a listening
    /// session on the ebook, a reading session on the audiobook. An update of the app marks the fix
    /// as due (ShouldFixMigratedTimeStats, kept in the app's settings); the next FixStatsMigration
    /// then moves each such session to the synchrobook's part of its kind, if the database was
    /// migrated, and clears the mark.
    /// </summary>
    public static class TimeStatsMigrationHandler
    {
        private const string FixDueKey = nameof(ShouldFixMigratedTimeStats);

        public static void ShouldFixMigratedTimeStats(int lastVersion, int currentVersion)
        {
            nameof(TimeStatsMigrationHandler).LogDebug($"app updated from {lastVersion} to {currentVersion}: migrated time stats to be checked");
            Settings.Instance.AddOrUpdateValue(FixDueKey, true);
        }

        /// <summary>
        /// A failure is only logged (the mark stays, so the next start tries again): the caller
        /// subscribes without an error handler.
        /// </summary>
        public static IObservable<Unit> FixStatsMigration() =>
            ObservableFactory.CreateUnit(() =>
            {
                try
                {
                    if (!Settings.Instance.GetValueOrDefault(FixDueKey, false))
                    {
                        return;
                    }

                    var realmFactory = IoCContainer.Instance.Resolve<IRealmFactory>();
                    realmFactory.WithRealm(realm =>
                    {
                        if (realmFactory.GetRealmRepository<ISettingsRepository>(realm).Common.WasDbMigrated)
                        {
                            MoveStatsToTheirParts(realmFactory.GetRealmRepository<IPublicationMigrationRepository>(realm));
                        }
                    });
                    Settings.Instance.Remove(FixDueKey);
                }
                catch (Exception ex)
                {
                    nameof(TimeStatsMigrationHandler).LogWarning("Failed to fix migrated time stats", ex);
                }
            });

        private static void MoveStatsToTheirParts(IPublicationMigrationRepository repository)
        {
            foreach (var publication in repository.GetPublicationsWithSynchrobooks().ToList())
            {
                publication.SynchrobookPartId()
                    .FlatMap(repository.GetPublicationById)
                    .MatchSome(part =>
                    {
                        foreach (var stats in publication.Stats.Where(stats => stats.IsAudio != publication.IsAudio).ToList())
                        {
                            stats.UpdatePublication(part);
                        }
                    });
            }
        }
    }
}
