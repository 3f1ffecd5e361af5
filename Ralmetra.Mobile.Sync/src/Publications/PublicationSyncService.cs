/*
 * Brings the local publication store in line with a remote document list. SynchronizePublications
 * reads the last sync time and fetches the remote list, paging when the filters include an
 * OptionsFilter. It classifies each item as Download, Update or Ignore against the local
 * repository, then creates new publications with their own directories and updates the metadata of
 * changed ones. Along the way it pairs ebooks with audiobooks as synchrobooks, queues cover
 * miniatures and returns the publication ids it gathered for confirmation. SyncPublication
 * refreshes one publication's metadata and, for ebooks, its content meta.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download.Cover;
using Realms;
using Optional;
using Optional.Collections;
using Optional.Unsafe;
using Ralmetra.Core.Comm.Data.Filters;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Extensions;
using Ralmetra.Mobile.Domain.Extensions;

namespace Ralmetra.Mobile.Sync.Publications
{
    /// <summary>
    /// Provides service allowing to synchronize publications.
    /// </summary>
    public class PublicationSyncService : IPublicationSyncService
    {
        /// <summary>
        /// Needed for log purposes.
        /// </summary>
        public string Tag
        {
            // Uses the runtime type name, so a subclass logs under its own name.
            get { return GetType().Name; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PublicationSyncService"/> class.
        /// </summary>
        /// <param name="realm">The realm.</param>
        /// <param name="container">The container.</param>
        public PublicationSyncService(Realm realm, IContainer container)
        {
            if (realm == null) throw new ArgumentNullException("realm");
            if (container == null) throw new ArgumentNullException("container");

            // Every collaborator is resolved once here, after the null checks and before any sync
            // call.
            _logService = container.Resolve<ILogService>();
            _publicationFactory = container.Resolve<IPublicationFactory>();
            _publicationFileService = container.Resolve<IPublicationFileService>();
            _coverDownloadService = container.Resolve<ICoverDownloadService>();
            _platformInfo = container.Resolve<IPlatformInfo>();
            _filterService = container.Resolve<ISyncContentFilterService>();
            _synchrobookService = container.Resolve<ISynchrobookService>();

            // The repository is bound to the Realm passed in, so every read and write in this
            // service goes through that instance. Realm instances are confined to the thread that
            // opened them.
            var writeTransaction = container.Resolve<IRealmFactory>();
            _publicationRepository =
                writeTransaction.GetRealmRepository<IPublicationSyncRepository>(realm);
            _contentService = container.Resolve<IPublicationContentService>();
            _notificationController = container.Resolve<IPublicationNotificationController>();
        }

        /// <summary>
        /// Synchronizes the publications.
        /// </summary>
        /// <param name="connection">The core connection.</param>
        /// <returns>List of publications that need to be confirmed.</returns>
        public IEnumerable<PublicationId> SynchronizePublications(ICoreConnection connection)
        {
            var stopWatchSync = Stopwatch.StartNew();
            _logService.Debug(Tag, $"SynchronizePublications started");

            // Lista dokumentow
            var stopWatchList = Stopwatch.StartNew();
            // Get last sync date from settings
            var settingsRepo = IoCContainer.Instance.Resolve<ISettingsReader>();
            var lastSync = settingsRepo.GetSettings<Option<DateTimeOffset>>(config => config.LastSync);
            // Materialized once because the list is both logged and walked again below.
            var documents = QueryForDocuments(connection, lastSync).ToList();
            stopWatchList.Stop();
            _logService.Debug(
                Tag,
                $"SynchronizePublications listDocuments response received in {stopWatchList.ElapsedMilliseconds} ms");
            var loggedIds = string.Join(",", documents.Select(item => item.Id));
            _logService.Debug(
                Tag,
                $"SynchronizePublications fetched {documents.Count} documents list with ids=[{loggedIds}]");

            // The set starts with the confirmation ids of items that already exist locally.
            // ShouldConfirmItem gives no id for paper items or for items with no local copy.
            var allItemsToSync = DetermineItemsToSync(documents).ToList();
            var idsToSync = new HashSet<PublicationId>(
                allItemsToSync.Where(x => x.PublicationId.HasValue)
                .Select(x => x.PublicationId.ValueOrFailure()));

            var innerStopWatch = Stopwatch.StartNew();

            _logService.Debug(Tag, "Begin processing of data");

            // Deferred query; HandleNewItems enumerates it once through ToList.
            var newBooks = allItemsToSync.Where(x => x.RequestedAction == SyncAction.Download);

            // Newly created publications add their ids, built from the stored publication's
            // version.
            foreach (var confirmed in HandleNewItems(newBooks))
            {
                idsToSync.Add(confirmed);
            }

            // Updates run after the creations, so the synchrobook pairing for new items has
            // already happened.
            var updatedBooks = allItemsToSync.Where(x => x.RequestedAction == SyncAction.Update).ToList();

            HandleUpdates(updatedBooks);

            _logService.Debug(Tag, $"Data processed in {innerStopWatch.ElapsedMilliseconds} ms");

            stopWatchSync.Stop();
            _logService.Debug(
                Tag, $"SynchronizePublications finished in {stopWatchSync.ElapsedMilliseconds} ms");
            // Returned as the set itself, so an id that is both confirmed and created appears
            // once.
            return idsToSync;
        }

        /// <summary>
        /// With an OptionsFilter among the filters, pages are requested until one is empty or its
        /// last item has no next token; without one, a single request is made. For example, pages
        /// ending in token "a" and then null take two requests and return both pages combined.
        /// </summary>
        private IEnumerable<AbstractListItem> QueryForDocuments(
            ICoreConnection connection, Option<DateTimeOffset> lastSync)
        {
            var contentFilters = _filterService.GetContentFilters(lastSync)
                .ToList();

            // Only the first OptionsFilter is used for paging.
            var options = contentFilters
                .FirstOrNone(x => x is OptionsFilter)
                .Map(x => (OptionsFilter)x);

            return options.Match(options =>
            {
                var results = new List<AbstractListItem>();
                var count = 0;
                do
                {
                    // The same filter list is sent each time; the OptionsFilter inside it has been
                    // given the new token, so each request asks for the following page.
                    var items = connection.ListDocuments(contentFilters);
                    count = items.Count;
                    // An empty page ends paging, and so does a page whose last item carries no
                    // token (checked by the loop condition).
                    if (count == 0)
                    {
                        break;
                    }

                    // Last() needs at least one UnlimitedDocumentListItem on a non-empty page, or
                    // it throws. A null token stays null here and ends the loop.
                    var nextPageToken = items.OfType<UnlimitedDocumentListItem>().Last().NextPageToken
                        .SomeNotNull().ValueOrDefault();
                    options.Options.NextPageToken = nextPageToken;

                    results.AddRange(items);

                    // Pauses 100 ms between page requests, blocking the calling thread.
                    Task.Delay(TimeSpan.FromMilliseconds(100)).GetAwaiter().GetResult();
                } while (options.Options.NextPageToken != null);

                return results;
            }, () => connection.ListDocuments(contentFilters));
        }

        /// <summary>
        /// Looks up each remote item by its remote id, then decides its action and confirmation id.
        /// Whether the local copy is a sample is recorded, defaulting to false when there is no
        /// local copy.
        /// </summary>
        private IEnumerable<PublicationSyncItem> DetermineItemsToSync(IEnumerable<AbstractListItem> remoteItems)
        {
            var localRepository = _publicationRepository;
            var result = new List<PublicationSyncItem>();
            foreach (var remoteItem in remoteItems)
            {
                var localPublication = localRepository.GetPublicationByRemoteId(remoteItem.Id);
                var determinedSync = DetermineSyncAction(remoteItem, localPublication);
                var requiredId = ShouldConfirmItem(remoteItem, localPublication);
                var syncItem = new PublicationSyncItem(determinedSync, requiredId, remoteItem,
                    localPublication.Map(x => x.IsSample).ValueOr(false));
                if (determinedSync == SyncAction.Update)
                {
                    // Only Update items get the local publication attached; Download has none, and
                    // Ignore does not need it.
                    syncItem.AddPublicationData(localPublication.ValueOrFailure());
                }
                result.Add(syncItem);
            }
            return result;
        }

        /// <summary>
        /// Materialized once; with no new items, no store, synchrobook or cover calls happen.
        /// </summary>
        private IEnumerable<PublicationId> HandleNewItems(IEnumerable<PublicationSyncItem> newItems)
        {
            var actualNewItems = newItems.ToList();
            return actualNewItems.IsEmpty()
                ? Enumerable.Empty<PublicationId>()
                : CreatePublications(actualNewItems.Select(x => x.SyncData));
        }

        /// <summary>
        /// Stores all publications first, then pairs linked ebooks and audiobooks, queues covers
        /// and yields the new ids.
        /// </summary>
        private IEnumerable<PublicationId> CreatePublications(IEnumerable<AbstractListItem> remoteItems)
        {
            var publicationsToStore = CreatePublicationsToStore(remoteItems).ToList();
            _publicationRepository.StorePublications(publicationsToStore.Select(x => x.Publication));
            var possibleSynchrobooks = new HashSet<PossibleSynchrobook>();
            // An entry that is neither an ebook with a linked audiobook nor an audiobook with a
            // linked ebook adds no pair.
            foreach (var publicationStored in publicationsToStore.Where(x => x.HasLinkedAudiobook || x.HasLinkedEbook))
            {
                // Both branches build the pair in (ebook, audio) order, whichever side reported
                // the link.
                long ebookId, audioId;
                if (publicationStored.Publication.IsEbook && publicationStored.HasLinkedAudiobook)
                {
                    ebookId = publicationStored.Publication.RemoteId;
                    audioId = publicationStored.RemoteLinkedAudiobook.ValueOrFailure();
                    possibleSynchrobooks.Add(new PossibleSynchrobook(ebookId, audioId));
                }
                else if (publicationStored.Publication.IsAudio && publicationStored.HasLinkedEbook)
                {
                    audioId = publicationStored.Publication.RemoteId;
                    ebookId = publicationStored.RemoteLinkedEbook.ValueOrFailure();
                    possibleSynchrobooks.Add(new PossibleSynchrobook(ebookId, audioId));
                }
            }

            // The notification is raised only when ConnectSynchrobooks reports true.
            if (_synchrobookService.ConnectSynchrobooks(possibleSynchrobooks))
            {
                _notificationController.SynchrobookCreated();
            }

            // Covers are queued for non-trashed publications first, since false sorts before true,
            // and within each group the most recent first download comes first.
            foreach (var publication in publicationsToStore.Select(x => x.Publication)
                .OrderBy(x => x.IsTrashed)
                .ThenByDescending(x => x.FirstDownloadDate))
            {
                _coverDownloadService.EnqueueMiniature(publication);
            }

            // These ids carry the stored publication's version, while ShouldConfirmItem uses the
            // remote version.
            return publicationsToStore.Select(p => new PublicationId
            {
                DocumentId = p.Publication.RemoteId,
                Version = p.Publication.Version
            });
        }

        private IEnumerable<PublicationToStore> CreatePublicationsToStore(
            IEnumerable<AbstractListItem> documents)
        {
            var result = new List<PublicationToStore>();

            foreach (var document in documents)
            {
                // Each new publication gets a fresh GUID-named directory, created before the
                // factory builds the publication that refers to it.
                var directoryName = Guid.NewGuid().ToString();
                _publicationFileService.CreatePublicationDirectory(directoryName);

                var publicationToStore = _publicationFactory.CreatePublicationToStore(document, directoryName);

                result.Add(publicationToStore);
            }

            return result;
        }

        private void HandleUpdates(IEnumerable<PublicationSyncItem> itemsToUpdate)
        {
            var publications = new List<PublicationToUpdate>();
            foreach (var itemToUpdate in itemsToUpdate)
            {
                // Throws when an Update item carries no local publication.
                var publication = itemToUpdate.LocalPublication.ValueOrFailure("missing publication");
                _logService.Debug(this, $"HandleUpdates publication RemoteId={publication.RemoteId} Title={publication.Title}");
                var mapped = new PublicationToUpdate(publication.LocalId, itemToUpdate.SyncData);
                publications.Add(mapped);
            }

            // Metadata is written before pairing, so the synchrobook service sees the updated
            // records.
            UpdatePublicationsMeta(publications);
            var possibleSyncronizedBooks = new HashSet<PossibleSynchrobook>();
            // Only audiobooks that report a linked ebook form pairs here. Updated ebooks do not,
            // unlike in CreatePublications.
            foreach (var remoteSynchrobookPart in publications.Select(x => x.SyncData)
                .OfType<UnlimitedDocumentListItem>().Where(x => x.IsAudio() && x.HasLinkedEbook()))
            {
                // The extra HasValue check keeps the .Value access from throwing when the id is
                // absent.
                if (remoteSynchrobookPart.LinkedEbookId.HasValue)
                {
                    possibleSyncronizedBooks.Add(
                    new PossibleSynchrobook(remoteSynchrobookPart.LinkedEbookId.Value, remoteSynchrobookPart.Id));
                }
            }

            if (_synchrobookService.ConnectSynchrobooks(possibleSyncronizedBooks))
            {
                _notificationController.SynchrobookCreated();
            }
        }

        /// <summary>
        /// Paper items and items with no local copy give None. Otherwise the document id comes from
        /// the local copy and the version from the remote item. For example, a local version of 3
        /// and a remote version of 5 give an id with version 5.
        /// </summary>
        private Option<PublicationId> ShouldConfirmItem(AbstractListItem remoteItem,
            Option<IPublication> localPublication)
        {
            _logService.Debug(this, $"ShouldConfirmItem started for item [{remoteItem.Id}] {remoteItem.Name}");

            if (remoteItem.IsPaper())
            {
                return Option.None<PublicationId>();
            }

            return localPublication
                .Map(publication => new PublicationId
                {
                    DocumentId = publication.RemoteId,
                    Version = remoteItem.Version
                });
        }

        /// <summary>
        /// Paper items are ignored, and unknown items are downloaded. A local version above the
        /// remote one is ignored. At an equal or lower version, a publication with no downloaded
        /// content is updated. With downloaded content it is updated when the audiobook newly gains
        /// a remote ebook link or when the remote item is not meta-only. Otherwise the newer remote
        /// version is recorded and Ignore is returned, except for linkless audiobooks. For example,
        /// an ebook at local 2 and remote 4 that is meta-only ends as Ignore with AvailableVersion
        /// 4.
        /// </summary>
        private SyncAction DetermineSyncAction(AbstractListItem remoteItem,
            Option<IPublication> localPublication)
        {
            _logService.Debug(this, $"ShouldSyncPublication started for remoteItem [{remoteItem.Id}] {remoteItem.Name}");
            if (remoteItem.IsPaper())
            {
                return SyncAction.Ignore;
            }

            return localPublication.Match(publication =>
                {
                    if (publication.Version <= remoteItem.Version)
                    {
                        this.LogDebug($"ShouldSyncPublication remoteItem.Version={remoteItem.Version} publication.Version={publication.Version}");
                        if (publication.HasAnyDownloadedContent())
                        {
                            _logService.Debug(this, "ShouldSyncPublication HasDownloadedContent");

                            // Catches the case where the server now links an ebook that the local
                            // audiobook lacks.
                            if (publication.IsAudio)
                            {
                                var audiobook = (IAudiobook)publication;
                                if (remoteItem is UnlimitedDocumentListItem unlimitedRemote &&
                                    unlimitedRemote.LinkedEbookId.SomeNotNull().HasValue && !audiobook.LinkedEbook.HasValue)
                                {
                                    return SyncAction.Update;
                                }
                            }

                            var shouldDownloadMetaOnly = remoteItem.ShouldDownloadMetaOnly(_platformInfo);
                            _logService.Debug(this, $"ShouldSyncPublication shouldDownloadMetaOnly={shouldDownloadMetaOnly}");
                            if (!shouldDownloadMetaOnly)
                            {
                                return SyncAction.Update;
                            }

                            // A side effect inside the decision: the newer remote version is saved
                            // as available so it can be offered later, even though Ignore may
                            // follow.
                            if (publication.AvailableVersion != remoteItem.Version &&
                                publication.Version < remoteItem.Version)
                            {
                                publication.UpdateAvailableVersion(remoteItem.Version);
                            }

                            if (publication.IsAudio)
                            {
                                // A remote item that is not an UnlimitedDocumentListItem falls
                                // through to Ignore.
                                if (remoteItem is UnlimitedDocumentListItem unlimitedRemote &&
                                    !unlimitedRemote.LinkedEbookId.SomeNotNull().HasValue)
                                {
                                    return SyncAction.Update;
                                }
                            }
                            return SyncAction.Ignore;
                        }
                        _logService.Debug(this, "ShouldSyncPublication HasDownloadedContent == false");
                        return SyncAction.Update;
                    }

                    this.LogDebug($"doc {remoteItem.Name} current version={publication.Version}, remote version={remoteItem.Version}, category={remoteItem.CategoryId}. don't update!");
                    return SyncAction.Ignore;
                },
                () =>
                {
                    _logService.Debug(this,
                        $"ShouldSyncPublication publication is null for item [{remoteItem.Id}] {remoteItem.Name}");
                    return SyncAction.Download;
                });
        }

        /// <summary>
        /// Updates the publications meta.
        /// </summary>
        /// <param name="publications">The publications.</param>
        private void UpdatePublicationsMeta(IEnumerable<PublicationToUpdate> publications)
        {
            // An empty list returns before logging or touching the repository. Each publication
            // UpdateVersion returns has its cover requeued, and ebooks also have trash cleaned
            // from their directory.
            if (publications == null) throw new ArgumentNullException("publications");

            var publicationsToUpdate = publications.ToList();
            if (publicationsToUpdate.IsEmpty()) return;

            _logService.Debug(this, $"UpdatePublicationsMeta started");
            var stopWatch = Stopwatch.StartNew();
            var updatedPublications = _publicationRepository.UpdateVersion(publicationsToUpdate);
            foreach (var p in updatedPublications)
            {
                if (p.IsEbook)
                {
                    _publicationFileService.CleanTrashFromDirectory(p);
                }

                _coverDownloadService.EnqueueMiniature(p);
            }
            stopWatch.Stop();
            _logService.Debug(this, $"UpdatePublicationsMeta finished in {stopWatch.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// Returns quietly when the local id is unknown or the server has no matching item. For
        /// ebooks the metadata is updated before the content meta is fetched, so a missing meta
        /// throws after that update is already written. Any exception is logged as a warning and
        /// rethrown, and the elapsed time is logged in every case, early returns included.
        /// </summary>
        public void SyncPublication(IExtendedCoreConnection connection, Guid localId)
        {
            var stopWatch = Stopwatch.StartNew();
            _logService.Debug(Tag, $"synchronize meta started for book {localId}");
            try
            {
                var optionpublication = _publicationRepository.GetPublicationById(localId);

                if (!optionpublication.HasValue) return;

                var publication = optionpublication.ValueOrFailure();

                var maybeItem = connection.GetSingleItemDocumentList(publication);

                if (!maybeItem.HasValue) return;

                var item = maybeItem.ValueOrFailure();

                var mapped = new PublicationToUpdate(localId, item);
                var updateList = new List<PublicationToUpdate> { mapped };

                UpdatePublicationsMeta(updateList);

                if (publication.IsEbook)
                {
                    // The cast relies on IsEbook meaning the object implements IEbook.
                    var ebook = (IEbook)publication;
                    var meta = connection.RetrieveDocumentContentMeta(ebook);
                    if (meta == null)
                    {
                        throw new Exception($"Missing content meta for document {ebook.RemoteId}");
                    }

                    _contentService.StoreContentInfo(ebook, meta);
                }
            }
            catch (Exception e)
            {
                _logService.Warning(Tag, "error during meta sync", e);
                throw;
            }
            finally
            {
                stopWatch.Stop();
                _logService.Debug(Tag, $" synchronize finished in {stopWatch.ElapsedMilliseconds} ms");
            }
        }

        /// <summary>
        /// All fields are set once in the constructor; the repository is the Realm-bound one.
        /// </summary>
        private readonly IPublicationSyncRepository _publicationRepository;
        private readonly IPublicationContentService _contentService;
        private readonly ISyncContentFilterService _filterService;
        private readonly ISynchrobookService _synchrobookService;
        private readonly ILogService _logService;
        private readonly IPublicationFactory _publicationFactory;
        private readonly IPublicationFileService _publicationFileService;
        private readonly ICoverDownloadService _coverDownloadService;
        private readonly IPublicationNotificationController _notificationController;
        private readonly IPlatformInfo _platformInfo;
    }
}
