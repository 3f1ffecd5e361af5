/*
 * Refreshes the available sale formats of shelf publications from a remote client and stores them
 * in the local Realm database. SyncPublications gets its targets from PublicationsToSync, which
 * takes the whole shelf when no sync date is recorded or the last one is over a day old, and
 * otherwise only the given remote ids. Audio and ebook ids are fetched separately through
 * SyncAvailableFormats, which runs the async stream on a pool task and blocks the caller until it
 * finishes. Collected formats are stored, an event is published when any arrived, and the sync
 * date is saved only after an error-free whole-shelf pass.
 */
using Ralmetra.Core.Api3.AvailableFormats;
using Ralmetra.Core.Api3.AvailableFormats.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Domain.Exceptions;
using Ralmetra.Mobile.Domain.Extensions;
using Realms;

namespace Ralmetra.Mobile.Sync.Publications.Formats
{
    public class AvailableFormatsSyncService : IAvailableFormatsSyncService
    {
        private readonly IPublicationSyncRepository _publicationRepository;
        private readonly ISettingsReader _settingsReader;
        private readonly IAvailableFormatsClientFactory _factory;
        private readonly ISettingsWriter _settingsWriter;

        public AvailableFormatsSyncService(Realm realm, IRealmFactory realmFactory, ISettingsReader settingsReader, 
            ISettingsWriter settingsWriter, IAvailableFormatsClientFactory factory)
        {
            if (realm is null)
                throw new ArgumentNullException(nameof(realm));
            if (realmFactory is null)
                throw new ArgumentNullException(nameof(realmFactory));
            _settingsReader = settingsReader ?? throw new ArgumentNullException(nameof(settingsReader));
            _settingsWriter = settingsWriter ?? throw new ArgumentNullException(nameof(settingsWriter));
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));

            // The repository is bound to the realm passed in, so reads and the later store go
            // through that instance.
            _publicationRepository = realmFactory.GetRealmRepository<IPublicationSyncRepository>(realm);
        }

        public void SyncPublications(IEnumerable<long> remoteIds)
        {
            if (remoteIds is null)
                throw new ArgumentNullException(nameof(remoteIds));

            var (publicationsToSync, syncAll) = PublicationsToSync(remoteIds);
            // Nothing is stored, published or written to settings when no publication qualifies.
            if (publicationsToSync.IsEmpty())
                return;

            var results = new List<AvailableFormatsDTO>();
            var hasErrors = false;

            var audioIds = publicationsToSync
                .Where(x => x.IsAudio)
                .Select(x => x.RemoteId)
                .ToList();
            if (audioIds.Any())
            {
                var (audios, hasAudioErrors) = SyncAvailableFormats(audioIds,
                    (client, ids) => client.GetAudiosAvailableFormats(ids, "epub", SaleChannels.Unlimited | SaleChannels.Retail));
                results.AddRange(audios);
                // Plain assignment is enough here because this is the first fetch; the ebook
                // branch ORs into it.
                hasErrors = hasAudioErrors;
            }

            var ebookIds = publicationsToSync
                .Where(x => x.IsEbook)
                .Select(x => x.RemoteId)
                .ToList();
            if (ebookIds.Any())
            {
                var (ebooks, hasEbookErrors) = SyncAvailableFormats(ebookIds,
                    (client, ids) => client.GetEbooksAvailableFormats(ids, SaleChannels.Unlimited | SaleChannels.Retail));
                results.AddRange(ebooks);
                // OR keeps an earlier audio failure from being cleared by a clean ebook fetch.
                hasErrors |= hasEbookErrors;
            }

            // Called even when results is empty, e.g. when every request failed.
            _publicationRepository.StoreAvailableFormats(results);

            if (results.Any())
                AvailableFormatsSyncEvents.FormatsDataStored.Publish();

            // Partial syncs never move the date, so the one-day check keeps measuring from the
            // last complete shelf pass.
            if (!hasErrors && syncAll)
                _settingsWriter.WriteSettings(s => s.UpdateLastFormatsSyncDate(DateTimeOffsetProvider.UtcNow));
        }

        private (IReadOnlyCollection<IPublication> publications, bool syncAll) PublicationsToSync(IEnumerable<long> remoteIds)
        {
            var lastSync = _settingsReader.GetSettings(s => s.LastFormatsSync);
            // With no recorded date the optional is empty and ValueOr(true) forces a whole-shelf
            // sync.
            var syncAll = lastSync.Map(ShouldSync).ValueOr(true);
            // In both branches a synchrobook is kept only when it is an ebook with TTS content;
            // other publications always pass.
            if (syncAll)
            {
                // sync available formats for the whole shelf
                return (_publicationRepository.GetAllShelvePublications()
                    .Where(p => !p.IsSynchrobook || p.IsEbook && p.HasTtsContent).ToList(), true);
            }

            var ids = remoteIds.ToHashSet();
            // An empty id set yields an empty result, which makes SyncPublications return early.
            if (ids.IsEmpty())
                return (Array.Empty<IPublication>(), false);

            // sync available formats only for specified publications
            return (_publicationRepository.GetAllShelvePublications()
                .Where(p => ids.Contains(p.RemoteId) && (!p.IsSynchrobook || p.IsEbook && p.HasTtsContent))
                .ToList(), false);
        }

        /// <summary>
        /// Strictly more than one day: 25 hours gives about 1.04 and syncs, exactly 24 hours gives
        /// 1 and does not.
        /// </summary>
        private static bool ShouldSync(DateTimeOffset lastSync) => DateTimeOffsetProvider.UtcNow.Subtract(lastSync).TotalDays > 1;

        private (IEnumerable<AvailableFormatsDTO> availableFormats, bool hasErrors) SyncAvailableFormats(IEnumerable<long> remoteId,
            Func<IAvailableFormatsClient, IEnumerable<long>, IAsyncEnumerable<AvailableFormatsResponseDTO>> resultFunc)
        {
            var results = new List<AvailableFormatsDTO>();
            // Signalled once at the end of the task; both catch blocks fall through to Set, so
            // WaitOne is released after any exception from the stream.
            var ev = new AutoResetEvent(false);
            var hasErrors = false;
            Task.Run(async () =>
            {
                try
                {
                    await foreach (var response in resultFunc.Invoke(_factory.CreateClient(), remoteId))
                    {
                        // A failed response is logged and flagged, but its BookFormats are still
                        // added on the next line.
                        if (!response.IsSuccess)
                        {
                            var exc = new UnableToGetAvailableFormatsException(string.Join(' ', response.Errors));
                            this.LogReport(exc, "SyncAvailableFormats - unable to get available formats");
                            hasErrors = true;
                        }
                        results.AddRange(response.BookFormats);
                    }
                }
                catch (Exception ex) when (ex.IsNetworkConnectionError())
                {
                    // Network errors are only logged as errors, while other failures go through
                    // LogReport.
                    this.LogError("SyncAvailableFormats - unable to get available formats", new UnableToGetAvailableFormatsException(ex.Message));
                    hasErrors = true;
                }
                catch (Exception ex)
                {
                    var exc = new UnableToGetAvailableFormatsException(ex.Message);
                    this.LogReport(exc, "SyncAvailableFormats - unable to get available formats");
                    hasErrors = true;
                }

                ev.Set();
            });

            // Blocks the calling thread until the task signals, so results and hasErrors are read
            // only after the stream is done.
            ev.WaitOne();
            return (results, hasErrors);
        }
    }
}
