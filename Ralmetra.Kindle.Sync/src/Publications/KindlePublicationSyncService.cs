/*
 * Synchronizes the local publication store with the server's document list.
 * SynchronizePublications pages through the Mobi9 list and classifies each document against the
 * repository as Download, Update or Ignore. It then creates directories and records for new
 * documents, updates versions for changed ones, queues cover miniatures for both, and returns the
 * ids to confirm. SynchronizePublication refreshes one local publication, fetches its content
 * metadata and stores content info for the device serial number. All repository work runs inside
 * callbacks given to the realm factory's UseRepository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daltevan.DownloadManager.Enums;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Data.Filters;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Domain.Publications;
using Ralmetra.Kindle.Sync.Connection;
using Ralmetra.Kindle.Sync.Download.Cover;
using Ralmetra.Kindle.Sync.Extensions;
using Ralmetra.Mobile.IoC;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Kindle.Sync.Publications
{
    public class KindlePublicationSyncService : IKindlePublicationSyncService
    {
        /// <summary>
        /// Page size sent as the list limit, so each request asks for at most this many documents.
        /// </summary>
        const int ListDocumentsChunkSize = 500;

        readonly IKindlePublicationFactory _kindlePublicationFactory;
        readonly IKindleRealmFactory _kindleRealmFactory;
        readonly IKindleCoverDownloadService _coverDownloadService;
        readonly IKindlePublicationFileService _publicationFileService;
        readonly IKindlePublicationContentService _kindlePublicationContentService;

        public KindlePublicationSyncService(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            _kindlePublicationFactory = container.Resolve<IKindlePublicationFactory>();
            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
            _coverDownloadService = container.Resolve<IKindleCoverDownloadService>();
            _publicationFileService = container.Resolve<IKindlePublicationFileService>();
            _kindlePublicationContentService = container.Resolve<IKindlePublicationContentService>();
        }

        public IEnumerable<PublicationId> SynchronizePublications(ICoreConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            this.LogDebug("SynchronizePublications started");
            // The whole sync runs in one repository callback. ToList makes the lazy select in
            // DetermineItemsToSync, which queries the repository and logs, run once, and both
            // Where filters then reuse its results.
            var newItems = _kindleRealmFactory.UseRepository<IKindlePublicationRepository, IEnumerable<PublicationId>>(repository =>
            {
                IEnumerable<AbstractListItem> listDocumentsResponseItems = ListDocuments(connection);
                var itemsToSync = DetermineItemsToSync(repository, listDocumentsResponseItems).ToList();
                IEnumerable<KindlePublicationSyncItem> itemsToDownload = itemsToSync.Where(x => x.ShouldBeDownloaded());
                // New items are created before updates are applied. Both steps fully enumerate
                // their filtered sequences inside this callback.
                IEnumerable<PublicationId> newPublicationIds = ProcessNewItems(repository, itemsToDownload);
                IEnumerable<KindlePublicationSyncItem> itemsToUpdate = itemsToSync.Where(x => x.ShouldBeUpdated());
                ProcessUpdates(repository, itemsToUpdate);
                // DetermineItemsToConfirm builds a HashSet here, so the returned value no longer
                // depends on the repository scope.
                return DetermineItemsToConfirm(itemsToSync, newPublicationIds);
            });
            this.LogDebug("SynchronizePublications finished");

            return newItems;
        }

        static IEnumerable<AbstractListItem> ListDocuments(ICoreConnection connection)
        {
            var optionsFilter = CreateOptionsFilter();
            // The same optionsFilter instance sits in filterData, so setting its NextPageToken
            // below changes the next request without rebuilding the list.
            List<AbstractQueryFilter> filterData = CreateFilterData(optionsFilter);

            List<AbstractListItem> documents = new List<AbstractListItem>();

            while (true)
            {
                List<AbstractListItem> items = connection.ListDocuments(filterData);
                // An empty page, or a page whose last item carries no next-page token, ends the
                // loop.
                if (items.Count == 0)
                {
                    break;
                }

                var nextPageToken = GetNextPageToken(items);
                documents.AddRange(items);
                // When the last item carries no token, this page was the final one.
                if (!nextPageToken.HasValue)
                {
                    break;
                }

                // Example: pages of 500, 500 and 120 items, with a token on the last item of only
                // the first two pages, give 1120 documents after three requests.
                optionsFilter.Options.NextPageToken = nextPageToken.ValueOrDefault();
            }

            return documents;
        }

        static OptionsFilter CreateOptionsFilter()
        {
            return new OptionsFilter
            {
                Options = { Limit = ListDocumentsChunkSize }
            };
        }

        static List<AbstractQueryFilter> CreateFilterData(AbstractQueryFilter optionsFilter)
        {
            // Restricts the list to Mobi9 content and appends the paging options filter.
            return new List<AbstractQueryFilter>
                {
                    new DocumentListFilter {Argument = DocumentContentType.Mobi9, Type = DocumentListFilter.Identifier},
                    optionsFilter
                };
        }

        /// <summary>
        /// Last throws InvalidOperationException if the page holds no UnlimitedDocumentListItem. A
        /// null token becomes None, which ends paging.
        /// </summary>
        static Option<string> GetNextPageToken(IEnumerable<AbstractListItem> items)
        {
            return items.OfType<UnlimitedDocumentListItem>().Last().NextPageToken.SomeNotNull();
        }

        /// <summary>
        /// Lazy projection that queries the repository once per document on each enumeration.
        /// PublicationId is set only when a local publication exists, using its RemoteId with the
        /// server's version. LocalPublication is set only for Update items.
        /// </summary>
        IEnumerable<KindlePublicationSyncItem> DetermineItemsToSync(IKindlePublicationRepository repository, IEnumerable<AbstractListItem> documents)
        {
            return documents.Select(document =>
            {
                Option<IKindlePublication> localPublication = repository.GetPublicationByRemoteId(document.Id);
                KindleSyncItemAction itemSyncAction = DetermineSyncAction(document, localPublication);

                var publicationId = localPublication.Map(publication =>
                    new PublicationId
                    {
                        DocumentId = publication.RemoteId,
                        Version = document.Version
                    });

                Option<IKindlePublication> itemToUpdate = localPublication.Filter(_ => itemSyncAction == KindleSyncItemAction.Update);

                return new KindlePublicationSyncItem(itemSyncAction, publicationId, document, itemToUpdate);
            });
        }

        KindleSyncItemAction DetermineSyncAction(AbstractListItem document, Option<IKindlePublication> localPublication)
        {
            return localPublication.Match(
                publication =>
                {
                    // Equal versions also count as Update, so an unchanged document still goes
                    // through UpdateVersion. For example, local 3 and server 3 gives Update, while
                    // local 4 and server 3 gives Ignore.
                    if (publication.Version <= document.Version)
                    {
                        this.LogDebug($"{nameof(DetermineSyncAction)} updating item {nameof(UnlimitedDocumentListItem.Id)}={document.Id}, {nameof(UnlimitedDocumentListItem.Name)}={document.Name}");
                        return KindleSyncItemAction.Update;
                    }

                    this.LogDebug($"{nameof(DetermineSyncAction)} ignoring item {nameof(UnlimitedDocumentListItem.Id)}={document.Id}, {nameof(UnlimitedDocumentListItem.Name)}={document.Name}");
                    return KindleSyncItemAction.Ignore;
                },
                () =>
                {
                    this.LogDebug($"{nameof(DetermineSyncAction)} local publication not found for item {nameof(UnlimitedDocumentListItem.Id)}={document.Id}, {nameof(UnlimitedDocumentListItem.Name)}={document.Name}");
                    return KindleSyncItemAction.Download;
                });
        }

        IEnumerable<PublicationId> ProcessNewItems(IKindlePublicationRepository repository, IEnumerable<KindlePublicationSyncItem> newItems)
        {
            var itemsToDownload = newItems.ToList();
            // Returns an empty sequence without touching the repository when nothing needs
            // downloading.
            return !itemsToDownload.IsEmpty() ? CreatePublications(repository, itemsToDownload.Select(x => x.Document)) : Enumerable.Empty<PublicationId>();
        }

        IEnumerable<PublicationId> CreatePublications(IKindlePublicationRepository repository, IEnumerable<AbstractListItem> documents)
        {
            // Creating the directories and records is lazy. The ToList below runs it exactly once,
            // before StorePublications.
            var itemsToStore = CreatePublicationsToStore(documents);
            var publications = itemsToStore.Select(x => x.Publication).ToList();

            repository.StorePublications(publications);

            // Miniatures are queued with non-trashed items first, because false sorts before true,
            // and with the newest FirstDownloadDate first within each group.
            var ordered = publications.OrderBy(x => x.IsTrashed).ThenByDescending(x => x.FirstDownloadDate);
            foreach (var publication in ordered)
            {
                _coverDownloadService.EnqueueMiniature(publication);
            }

            // Lazy projection over the stored list. Each id carries the version of the newly
            // created record.
            return publications.Select(publication => new PublicationId
            {
                DocumentId = publication.RemoteId,
                Version = publication.Version
            });
        }

        IEnumerable<KindlePublicationToStore> CreatePublicationsToStore(IEnumerable<AbstractListItem> documents)
        {
            return documents.Select(document =>
            {
                // Because the name is the MD5 hex of the document Id, the same document always
                // maps to the same directory name.
                string directoryName = document.GetPublicationDirectoryName();
                _publicationFileService.CreatePublicationDirectory(directoryName);
                return _kindlePublicationFactory.CreatePublicationToStore(document, directoryName);
            });
        }

        void ProcessUpdates(IKindlePublicationRepository repository, IEnumerable<KindlePublicationSyncItem> itemsToUpdate)
        {
            // ValueOrFailure holds here because DetermineItemsToSync sets LocalPublication for
            // every Update item.
            IEnumerable<KindlePublicationToUpdate> publicationsToUpdate = itemsToUpdate.Select(item => new KindlePublicationToUpdate(item.LocalPublication.ValueOrFailure(), item.Document));
            UpdatePublicationsMetadata(repository, publicationsToUpdate);
        }

        void UpdatePublicationsMetadata(IKindlePublicationRepository repository, IEnumerable<KindlePublicationToUpdate> publications)
        {
            var publicationsToUpdate = publications.ToList();
            // Empty input returns early, so UpdateVersion is never called with an empty list.
            if (publicationsToUpdate.IsEmpty())
            {
                return;
            }

            // Only the publications that the repository returns get a miniature queued.
            IEnumerable<IKindlePublication> publicationsWithNewVersions = repository.UpdateVersion(publicationsToUpdate);
            publicationsWithNewVersions.ForEach(publication =>
            {
                _coverDownloadService.EnqueueMiniature(publication);
            });
        }

        static IEnumerable<PublicationId> DetermineItemsToConfirm(IEnumerable<KindlePublicationSyncItem> itemsToSync, IEnumerable<PublicationId> newPublicationIds)
        {
            // Union of ids from items that already had a local publication (Update and Ignore) and
            // ids of newly created ones. The set drops duplicates as defined by PublicationId's
            // equality.
            var itemsToConfirm = new HashSet<PublicationId>(itemsToSync.Where(x => x.PublicationId.HasValue).Select(x => x.PublicationId.ValueOrFailure()));
            newPublicationIds.ForEach(item => itemsToConfirm.Add(item));
            return itemsToConfirm;
        }

        public void SynchronizePublication(ICoreConnection connection, Guid localId)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            this.LogDebug($"{nameof(SynchronizePublication)} {nameof(localId)}={localId}");
            try
            {
                _kindleRealmFactory.UseRepository<IKindlePublicationRepository>(publicationRepository =>
                {
                    // Marks the publication as Downloading at zero progress before any network
                    // call. If a later step throws, this state has already been written.
                    publicationRepository.SetDownloadProgress(localId, 0U, DownloadStatusEnum.Downloading);
                    KindlePublicationToUpdate publicationToUpdate = publicationRepository.GetPublicationToUpdate(localId);
                    // Reuses the bulk path with a one-item list, so this publication may get a
                    // miniature queued too.
                    UpdatePublicationsMetadata(publicationRepository, new List<KindlePublicationToUpdate>
                    {
                        publicationToUpdate
                    });
                    DocMetadata documentContentMeta = connection.RetrieveDocumentContentMeta(publicationToUpdate.LocalPublication);

                    // A missing serial number throws InvalidOperationException inside the
                    // callback, after the progress and metadata updates have already run.
                    Option<KindleDeviceSerialNumber> serialNumberOption = GetKindleDeviceSerialNumber();
                    serialNumberOption.Match(serialNumber => _kindlePublicationContentService.StoreContentInfo(publicationToUpdate.LocalPublication, serialNumber, documentContentMeta),
                        () => throw new InvalidOperationException("Kindle device serial number is not set"));
                });
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown with its stack trace intact. The finally
                // block logs completion on both the success and failure paths.
                this.LogDebug($"{nameof(SynchronizePublication)} exception: {e}");
                throw;
            }
            finally
            {
                this.LogDebug($"{nameof(SynchronizePublication)} finished");
            }
        }

        Option<KindleDeviceSerialNumber> GetKindleDeviceSerialNumber()
        {
            // Reads the serial number in its own repository scope. None passes through Map without
            // calling Create.
            Option<string> kindleDeviceSerialNumberOption = _kindleRealmFactory.UseRepository<IKindleSettingsRepository, Option<string>>(repository => repository.KindleConfig.SerialNumber);
            return kindleDeviceSerialNumberOption.Map(KindleDeviceSerialNumber.Create);
        }
    }
}
