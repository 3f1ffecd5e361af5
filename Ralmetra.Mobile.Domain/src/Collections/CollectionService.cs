/*
 * Manages collections (shelves) and which publications sit on them, opening a realm through the
 * realm factory for each operation and asking the sync controller for a shelves-and-trash sync
 * after writes. The four public membership calls all route into one private method that loads the
 * publication and the shelf and then applies the requested CollectionChangeAction. A synchrobook
 * is handled as its two linked parts, an ebook and an audiobook, so both parts end up on the same
 * shelves. The PublishSyncRequired overloads run a write first and request the sync only
 * afterwards, so the sync always sees the finished change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.IoC;
using static Optional.Unsafe.OptionUnsafeExtensions;


namespace Ralmetra.Mobile.Domain.Collections
{
    public class CollectionService : ICollectionService
    {
        private readonly IRealmFactory _realmFactory;
        private readonly ISyncRequestController _syncRequestController;

        /// <summary>
        /// Both dependencies are resolved once here and reused by every call.
        /// </summary>
        public CollectionService(IContainer container)
        {
            _realmFactory = container.Resolve<IRealmFactory>();
            _syncRequestController = container.Resolve<ISyncRequestController>();
        }

        /// <summary>
        /// Gives the ebook and the audiobook the union of their shelves: each gets the shelves only
        /// the other part is on. For example, ebook on A and B, audiobook on B and C: the audiobook
        /// gains A and the ebook gains C. Throws ArgumentException if either part is missing, and
        /// does nothing if either is trashed.
        /// </summary>
        public void MergeSynchrobookCollections(Guid ebookId, Guid audiobookId, bool shouldSync)
        {
            _realmFactory.WithRealm(realm =>
            {
                var publicationRepository = _realmFactory.GetRealmRepository<IPublicationRepository>(realm);

                var ebookOption = publicationRepository.GetEbookById(ebookId);
                if (!ebookOption.HasValue)
                {
                    throw new ArgumentException($"missing ebook for id {ebookId}");
                }
                var audiobookOption = publicationRepository.GetAudiobookById(audiobookId);
                if (!audiobookOption.HasValue)
                {
                    throw new ArgumentException($"missing audiobook for id {audiobookId}");
                }

                var ebook = ebookOption.ValueOrFailure();
                var audiobook = audiobookOption.ValueOrFailure();

                if (audiobook.IsTrashed || ebook.IsTrashed)
                {
                    return;
                }

                // Grouping by LocalId before ToDictionary keeps one shelf per id, because
                // ToDictionary would throw on a duplicate key.
                var ebookShelves = ebook.Shelves.ToList()
                    .GroupBy(x => x.LocalId, x => x)
                    .ToDictionary(k => k.Key, shelves => shelves.First());

                var audiobookShelves = audiobook.Shelves.ToList()
                    .GroupBy(x => x.LocalId, x => x)
                    .ToDictionary(k => k.Key, shelves => shelves.First());

                var ebookShelvesToAdd = ebookShelves.Values.Where(collection => !audiobookShelves.ContainsKey(collection.LocalId)).ToList();
                var audiobookShelvesToAdd = audiobookShelves.Values.Where(collection => !ebookShelves.ContainsKey(collection.LocalId)).ToList();

                var shelfWriteRepository = _realmFactory.GetRealmRepository<IShelfWriteRepository>(realm);

                if (ebookShelvesToAdd.Any())
                {
                    shelfWriteRepository.AddPublicationToShelves(audiobook, ebookShelvesToAdd);
                }
                if (audiobookShelvesToAdd.Any())
                {
                    shelfWriteRepository.AddPublicationToShelves(ebook, audiobookShelvesToAdd);
                }

                // A sync is requested only when the caller asks for it and at least one shelf was
                // actually added.
                if (shouldSync && (ebookShelvesToAdd.Any() || audiobookShelvesToAdd.Any()))
                {
                    PublishSyncRequired();
                }
            });
        }

        /// <summary>
        /// Returns false, with a debug log, when the publication or the shelf cannot be found.
        /// Otherwise it returns true even when the action changes nothing, such as Add for a
        /// publication already on the shelf.
        /// </summary>
        private bool AddOrRemoveBookFromCollection(Guid collectionId, Guid publicationId, CollectionChangeAction changeAction)
        {
            return _realmFactory.WithRealm(realm =>
            {
                var publicationOption = _realmFactory.GetRealmRepository<IPublicationRepository>(realm).GetPublicationById(publicationId);
                if (!publicationOption.HasValue)
                {
                    this.LogDebug($"AddOrRemoveBookFromCollection public with id={publicationId} not found");
                    return false;
                }
                var shelfRepository = _realmFactory.GetRealmRepository<IShelfRepository>(realm);
                var shelfWriteRepository = _realmFactory.GetRealmRepository<IShelfWriteRepository>(realm);
                var targetCollectionOption = shelfRepository.GetShelfById(collectionId);
                if (!targetCollectionOption.HasValue)
                {
                    this.LogDebug($"AddOrRemoveBookFromCollection shelf with id={collectionId} not found");
                    return false;
                }
                var publication = publicationOption.ValueOrFailure();
                var targetCollection = targetCollectionOption.ValueOrFailure();
                if (publication.IsSynchrobook)
                {
                    AddOrRemoveSynchrobookFromCollection(changeAction, shelfWriteRepository, publication,
                        targetCollection);
                    return true;
                }
                TryPublishAddedToCollectionEvent(changeAction, targetCollection, publication);
                StoreChange(changeAction, targetCollection, publication, shelfWriteRepository);
                return true;
            });
        }

        /// <summary>
        /// Resolves the other part of the synchrobook through its link, which is expected to exist
        /// because ValueOrFailure throws when the option is empty. Trashed parts are skipped, and a
        /// TTS audiobook is never stored on the shelf.
        /// </summary>
        private void AddOrRemoveSynchrobookFromCollection(CollectionChangeAction changeAction, IShelfWriteRepository shelfWriteRepository, IPublication publication, IShelf targetCollection)
        {
            IEbook ebook;
            IAudiobook audiobook;
            if (publication.IsEbook)
            {
                ebook = (IEbook)publication;
                audiobook = ebook.LinkedAudiobook.ValueOrFailure();
            }
            else
            {
                audiobook = (IAudiobook)publication;
                ebook = audiobook.LinkedEbook.ValueOrFailure();
            }
            // The analytics event fires once per synchrobook: for the ebook if it is not trashed,
            // otherwise for the audiobook.
            if (!ebook.IsTrashed)
            {
                TryPublishAddedToCollectionEvent(changeAction, targetCollection, ebook);
            }
            else if (!audiobook.IsTrashed)
            {
                TryPublishAddedToCollectionEvent(changeAction, targetCollection, audiobook);
            }
            // When both parts will be stored, the ebook's write is made with notification off, so
            // only the audiobook's write notifies. Example: ebook live and audiobook TTS gives 1,
            // so the ebook's write notifies. Both live and not TTS gives 2, so the ebook passes
            // false and the audiobook uses the default true.
            var notifyAboutChangesCount = 1;
            if(!ebook.IsTrashed && !audiobook.IsTrashed && !audiobook.IsTts)
            {
                notifyAboutChangesCount = 2;
            }

            if (!ebook.IsTrashed)
            {
                StoreChange(changeAction, targetCollection, ebook, shelfWriteRepository, notifyAboutChangesCount == 1);
            }
            if (!audiobook.IsTrashed && !audiobook.IsTts)
            {
                StoreChange(changeAction, targetCollection, audiobook, shelfWriteRepository);
            }
        }

        /// <summary>
        /// Has to run before StoreChange, because a Toggle counts as an add only while the
        /// publication is still off the shelf.
        /// </summary>
        private void TryPublishAddedToCollectionEvent(CollectionChangeAction changeAction, IShelf targetCollection, IPublication publication)
        {
            if (changeAction == CollectionChangeAction.Add ||
                (changeAction == CollectionChangeAction.Toggle && !targetCollection.IsPublicationOnShelf(publication)))
            {
                AnalyticsEvents.PublicationAddedToCollection.Publish(
                    publication.Title,
                    publication.Author,
                    publication.RemoteId,
                    targetCollection.Name);
            }
        }

        /// <summary>
        /// Add and Restore write only when the publication is absent, Remove only when it is
        /// present, and Toggle flips membership. A sync is requested only when a write actually
        /// happens. Any other action value throws ArgumentOutOfRangeException.
        /// </summary>
        private void StoreChange(CollectionChangeAction changeAction, IShelf targetCollection,
            IPublication publication,
            IShelfWriteRepository shelfWriteRepository,
            bool notifyChanges = true)
        {
            var isPublicationAlreadyOnCollection = targetCollection.IsPublicationOnShelf(publication);
            this.LogDebug($"AddOrRemoveBookFromCollection shelf contains version info - {isPublicationAlreadyOnCollection}");

            switch (changeAction)
            {
                case CollectionChangeAction.Add:
                case CollectionChangeAction.Restore:
                    if (!isPublicationAlreadyOnCollection)
                    {
                        PublishSyncRequired(() => shelfWriteRepository.AddPublicationToShelf(publication, targetCollection, notifyChanges));
                    }
                    break;
                case CollectionChangeAction.Remove:
                    if (isPublicationAlreadyOnCollection)
                    {
                        PublishSyncRequired(() => shelfWriteRepository.RemovePublicationFromShelf(publication, targetCollection, notifyChanges));
                    }
                    break;
                case CollectionChangeAction.Toggle:
                {
                    if (!isPublicationAlreadyOnCollection)
                    {
                        PublishSyncRequired(() => shelfWriteRepository.AddPublicationToShelf(publication, targetCollection, notifyChanges));
                    }
                    else
                    {
                        PublishSyncRequired(() => shelfWriteRepository.RemovePublicationFromShelf(publication, targetCollection, notifyChanges));
                    }
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(changeAction), changeAction, null);
            }
        }

        /// <summary>
        /// Toggles membership: adds the publication if it is off the shelf, removes it otherwise.
        /// </summary>
        public bool AddOrRemoveBookFromCollection(Guid collectionId, Guid publicationId)
        {
            return AddOrRemoveBookFromCollection(collectionId, publicationId, CollectionChangeAction.Toggle);
        }

        public bool RemovePublicationFromCollection(Guid collectionId, Guid publicationId)
        {
            return AddOrRemoveBookFromCollection(collectionId, publicationId, CollectionChangeAction.Remove);
        }

        public bool AddPublicationToCollection(Guid collectionId, Guid publicationId)
        {
            return AddOrRemoveBookFromCollection(collectionId, publicationId, CollectionChangeAction.Add);
        }

        /// <summary>
        /// Behaves like Add in the store step but never raises the added-to-collection analytics
        /// event.
        /// </summary>
        public bool RestorePublicationToCollection(Guid collectionId, Guid publicationId)
        {
            return AddOrRemoveBookFromCollection(collectionId, publicationId, CollectionChangeAction.Restore);
        }

        /// <summary>
        /// Returns the id that AddShelf gives the new shelf. The sync is requested after the realm
        /// call has finished.
        /// </summary>
        public Guid CreateCollection(string collectionName)
        {
            return PublishSyncRequired(() => _realmFactory.WithRealm(realm => _realmFactory.GetRealmRepository<IShelfWriteRepository>(realm).AddShelf(collectionName)));
        }

        /// <summary>
        /// The shelf is marked as removed rather than deleted, so RevertRemovingCollection can
        /// bring it back. ShelfRemoved is published only after the write and the sync request.
        /// </summary>
        public void RemoveCollection(Guid collectionId)
        {
            PublishSyncRequired(repo =>
            {
                repo.MarkAsRemoved(collectionId);

            });
            ShelfEvents.ShelfRemoved.Publish(collectionId);
        }

        public void RevertRemovingCollection(Guid collectionId)
        {
            PublishSyncRequired(repo =>
            {
                repo.RevertRemovingCollection(collectionId);
            });
        }

        public void RenameCollection(Guid collectionId, string newName)
        {
            PublishSyncRequired(repo =>
            {
                repo.Rename(collectionId, newName);
            });
        }

        /// <summary>
        /// Requests a sync without running a write of its own. MergeSynchrobookCollections uses it
        /// after writing through its own repository.
        /// </summary>
        private void PublishSyncRequired()
        {
            _syncRequestController.RequestSyncShelvesAndTrash();
        }

        /// <summary>
        /// Runs the action in the caller's context, so a call made inside a WithRealm lambda writes
        /// through that realm's repository.
        /// </summary>
        private void PublishSyncRequired(Action action)
        {
            action.Invoke();
            _syncRequestController.RequestSyncShelvesAndTrash();
        }

        /// <summary>
        /// Opens its own realm and hands the action a shelf write repository bound to it. The sync
        /// is requested after WithRealm returns.
        /// </summary>
        private void PublishSyncRequired(Action<IShelfWriteRepository> action)
        {
            _realmFactory.WithRealm(realm =>
            {
                var repo = _realmFactory.GetRealmRepository<IShelfWriteRepository>(realm);
                action.Invoke(repo);
            });
            _syncRequestController.RequestSyncShelvesAndTrash();
        }

        /// <summary>
        /// Same as the Action overload, but passes back the action's result.
        /// </summary>
        private T PublishSyncRequired<T>(Func<T> action)
        {
            var result = action.Invoke();
            _syncRequestController.RequestSyncShelvesAndTrash();
            return result;
        }
    }
}
