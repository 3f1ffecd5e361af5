/*
 * Wipes the signed-in user's local data in one realm scope, under a lock. It first resets
 * settings, search history, subscription info and time stats, then clears text fragments and
 * shelves. Next it deletes each publication's stored content while the publication records still
 * exist, then clears the audio tables and the publication records. Samples are removed last.
 */
using Ralmetra.Mobile.Common.App;
using Ralmetra.Mobile.Db.Audio;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Mobile.Db.TextFragments;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.Domain.Samples;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Domain
{
    public class LogoutWorkflow : ILogoutWorkflow
    {
        private readonly IRealmFactory _realmFactory;
        private readonly IPublicationContentService _contentService;
        private readonly ISampleRemoveWorkflow _sampleRemoveWorkflow;
        private readonly IAppInfoStorage _appInfoStorage;
        /// <summary>
        /// Per-instance lock, so overlapping Logout calls on the same workflow run one after the
        /// other rather than interleaving their clears.
        /// </summary>
        private readonly object _sync = new();

        public LogoutWorkflow(IContainer container)
        {
            _realmFactory = container.Resolve<IRealmFactory>();
            _contentService = container.Resolve<IPublicationContentService>();
            _sampleRemoveWorkflow = container.Resolve<ISampleRemoveWorkflow>();
            _appInfoStorage = container.Resolve<IAppInfoStorage>();
        }

        /// <summary>
        /// Virtual, so a subclass can wrap or replace the logout sequence.
        /// </summary>
        public virtual void Logout()
        {
            lock (_sync)
            {
                _appInfoStorage.SetLastSentOsVersion(string.Empty);

                _realmFactory.WithRealm(realm =>
                {
                    _realmFactory.GetRealmRepository<Db.Search.IRecentSearchPhraseRepository>(realm).Clear();
                    var settingsRepo = _realmFactory.GetRealmRepository<Db.Settings.ISettingsRepository>(realm);
                    // Only the sign-up part of the app config is cleared, while sync dates and
                    // account info go back to their defaults rather than being emptied.
                    settingsRepo.AppConfig.ClearSignUpConfig();
                    settingsRepo.SyncDates.RestoreDefault();
                    settingsRepo.AccountInfo.RestoreDefault();
                    _realmFactory.GetRealmRepository<Db.Unlimited.IUnlimitedInfoRepository>(realm).Reset();
                    _realmFactory.GetRealmRepository<Db.Publications.Stats.ITimeStatsRepository>(realm).Clear();

                    _realmFactory.GetRealmRepository<ITextFragmentRepository>(realm).Clear();
                    _realmFactory.GetRealmRepository<IShelfWriteRepository>(realm).Clear();

                    // Content is deleted from each publication record read here, before the
                    // publication write repository is cleared further down. Doing it after the
                    // clear would leave no records to walk, and the content would stay behind.
                    foreach (var publication in _realmFactory.GetRealmRepository<IPublicationRepository>(realm).GetAllPublications())
                        _contentService.Delete(publication);

                    _realmFactory.GetRealmRepository<IAudioChapterRepository>(realm).Clear();
                    _realmFactory.GetRealmRepository<IAudioVoiceRepository>(realm).Clear();

                    _realmFactory.GetRealmRepository<IPublicationWriteRepository>(realm).Clear();
                    // Runs inside this realm callback and under the lock, so sample removal
                    // finishes before Logout returns.
                    _sampleRemoveWorkflow.RemoveAllSamples();
                });
            }
        }
    }
}
