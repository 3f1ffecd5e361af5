/*
 * Stores the user's shelves of publications in Realm and applies sync with the server. Local edits
 * mark a shelf through EditTime and IsRemoved; GetAllModifiedShelves collects those for sending,
 * ImportRemoteShelveUpdates applies the server's changes, and SetShelvesUpToDate clears the marks
 * after a sync. Batch operations wrap their work in one Write. AddPublicationToShelf and
 * RemovePublicationFromShelf open no write of their own, which is why AddPublicationToShelves
 * calls them inside one. Changes to shelf contents and visibility are announced through the
 * publication notification controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Optional;
using Optional.Collections;
using Optional.Unsafe;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Realms;
using static Ralmetra.Core.Utils.Client.Extensions.EnumerableExtensions;

namespace Ralmetra.Mobile.Db.Shelves
{
    internal class ShelfRepository : RealmRepository, ISyncShelvesRepository, IShelfRepository, IShelfWriteRepository, IMigrationShelvesRepository
    {
        public ShelfRepository(
            Realm realm,
            IPublicationNotificationController notificationController)
            : base(realm)
        {
            _notificationController = notificationController;
        }

        /// <summary>
        /// Hidden shelves are left out here, while GetAllShelves and GetShelfByName still return
        /// them.
        /// </summary>
        public IEnumerable<IShelf> GetAllVisibleShelves()
        {
            return
                Realm.All<Shelf>()
                    .Where(x => x.IsRemoved == false)
                    .OrderBy(s => s.Name);
        }

        /// <summary>
        /// The name match is exact and case-sensitive, unlike ShelfWithNameExist; when several
        /// shelves share the name, the first one Realm yields is returned.
        /// </summary>
        public Option<IShelf> GetShelfByName(string shelfName)
        {
            var storedShelv = Realm.All<Shelf>()
                .Where(x => x.Name == shelfName)
                .FirstOrNone();
            return storedShelv.Map(x => (IShelf)x);
        }

        public IQueryable<IShelf> GetAllShelves()
        {
            return Realm.All<Shelf>();
        }

        /// <summary>
        /// A shelf counts as modified while EditTime is positive; SetShelvesUpToDate sets it back
        /// to zero.
        /// </summary>
        public IEnumerable<IShelf> GetAllModifiedShelves()
        {
            return Realm.All<Shelf>()
                .Where(x => x.EditTime > 0);
        }

        /// <summary>
        /// Runs in one write. It first deletes the shelves the server dropped (by the id they were sent
        /// under: a renamed one's name before the rename), then marks every
        /// remaining shelf as synced, except one edited from readTime to syncTime, after its changes
        /// were read and before they could be sent. Clearing IsRemoved here restores any hidden shelf
        /// that was not in shelvesToRemove.
        /// </summary>
        public void SetShelvesUpToDate(DateTimeOffset syncTime, IEnumerable<string> shelvesToRemove, DateTimeOffset readTime)
        {
            Write(() =>
            {
                // Each id removes at most one shelf, and ids matching no shelf are skipped;
                // AsEnumerable makes the UniqueId match run in memory over every shelf.
                foreach (var shelfName in shelvesToRemove)
                    Realm.All<Shelf>().AsEnumerable()
                        .Where(x => x.UniqueId == shelfName)
                        .FirstOrNone()
                        .MatchSome(Realm.Remove);

                foreach (var shelf in Realm.All<Shelf>())
                {
                    // The edit's time is the last sync's plus the edit time (see Shelf.UpdateEditTime).
                    var editedAt = shelf.LastSyncTimeValue + shelf.EditTime;
                    // Both bounds are inclusive and in milliseconds. Example: readTime 1,000 and
                    // syncTime 5,000; a shelf synced at 800 with EditTime 400 was edited at 1,200,
                    // so it is skipped and stays modified, while EditTime 100 gives 900, before
                    // readTime, and is cleared.
                    if (editedAt >= readTime.Ticks / Ticks && editedAt <= syncTime.Ticks / Ticks)
                        continue;

                    // The shelf is rebased on syncTime, so the offset of a later edit is measured
                    // from this sync.
                    shelf.EditTime = 0;
                    shelf.IsRemoved = false;
                    shelf.LastSyncTimeValue = syncTime.Ticks / Ticks;
                    shelf.LastSyncNameValue = null;
                }
            });
        }

        public void AddPublicationToShelves(IPublication publication, IEnumerable<IShelf> shelves)
        {
            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            if (shelves == null)
            {
                throw new ArgumentNullException(nameof(shelves));
            }

            // Materialised once so the empty check doesn't enumerate twice and an empty list opens
            // no write.
            var shelvesToAdd = shelves.ToList();
            if (shelvesToAdd.IsEmpty())
                return;

            Write(() =>
            {
                foreach (var shelf in shelvesToAdd)
                {
                    // publish is true, so one notification goes out per shelf, from inside the
                    // write.
                    AddPublicationToShelf(publication, shelf, true);
                }
            });
        }

        /// <summary>
        /// Each group is keyed by shelf name and holds remote publication ids; a group naming no
        /// shelf is skipped. Returns true if any publication was added to any shelf.
        /// </summary>
        public bool UpdateLocalShelves(IEnumerable<IGrouping<string, long>> shelvesToUpdate)
        {
            var anyAdded = false;
            Write(() =>
            {
                foreach (var shelveData in shelvesToUpdate)
                {
                    GetShelfByName(shelveData.Key)
                        .Map(shelf => (Shelf)shelf)
                        .MatchSome(shelf => { anyAdded |= AddPublications(shelf, shelveData.AsEnumerable()); });
                }
            });
            return anyAdded;
        }

        /// <summary>
        /// Remote ids with no local publication are skipped; EditTime is bumped once per shelf, and
        /// only if something was added.
        /// </summary>
        private bool AddPublications(Shelf persistedShelf, IEnumerable<long> publicationRemoteIds)
        {
            bool shouldUpdateEditTime = false;
            foreach (var publicationRemoteId in publicationRemoteIds)
            {
                Realm.FirstOrNone<Publication>(p => p.RemoteId == publicationRemoteId)
                    .MatchSome(publication =>
                    {
                        persistedShelf.PublicationList.Add(publication);
                        shouldUpdateEditTime = true;
                    });
            }

            if (shouldUpdateEditTime)
            {
                persistedShelf.UpdateEditTime();
            }

            return shouldUpdateEditTime;
        }

        public void ImportRemoteShelveUpdates(IEnumerable<ShelfSyncItem> items)
        {
            Write(() =>
            {
                foreach (var syncItem in items)
                {
                    var shelfOption = GetShelfByName(syncItem.UniqueName)
                        .Map(s => (Shelf)s);

                    // A removal for a shelf that doesn't exist locally is ignored.
                    if (syncItem.Removed)
                    {
                        if (shelfOption.HasValue)
                        {
                            Realm.Remove(shelfOption.ValueOrFailure());
                        }
                    }
                    else
                    {
                        // Example: UniqueName "A" with NewName "B" renames an existing "A" to "B",
                        // or creates "B" when "A" is missing; with no NewName a missing shelf is
                        // created as "A".
                        var isNewShelf = !shelfOption.HasValue;
                        var shelf = shelfOption.ValueOr(
                            () => Realm.Add(
                                new Shelf
                                {
                                    Name = string.IsNullOrEmpty(syncItem.NewName) ? syncItem.UniqueName : syncItem.NewName
                                })
                        );
                        // A rename is applied only to a shelf that already existed; a shelf
                        // created just now already has the server's current name.
                        if (!isNewShelf && !string.IsNullOrEmpty(syncItem.NewName))
                        {
                            shelf.Rename(syncItem.NewName);
                        }

                        // Contents are replaced, not merged: the list is cleared and refilled from
                        // the server's ids, which bumps EditTime when any publication is found.
                        ImportShelfPublications(shelf, syncItem.Items.Select(x => x.Id));
                    }
                }
            });
        }

        public void Clear()
        {
            Clear<Shelf>();
        }

        /// <summary>
        /// The analytics event carries the old name, read before the rename; an unknown id does
        /// nothing.
        /// </summary>
        public void Rename(Guid localId, string newName)
        {
            GetShelfById(localId)
                .MatchSome(shelf =>
                {
                    AnalyticsEvents.CollectionRenamed.Publish(shelf.Name, newName, shelf.PublicationsCount);
                    ((Shelf)shelf).Rename(newName);
                });
        }

        public Option<IShelf> GetShelfById(Guid shelfId)
        {
            var storedShelv = Realm.FindOrNone<Shelf>(shelfId);
            return storedShelv.Map(x => (IShelf)x);
        }

        /// <summary>
        /// The publish flag lets a batch caller suppress the per-shelf notification.
        /// </summary>
        public void AddPublicationToShelf(IPublication publication, IShelf shelf, bool publish = true)
        {
            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            if (shelf == null)
            {
                throw new ArgumentNullException(nameof(shelf));
            }

            ((Shelf)shelf).AddPublication(publication);
            if (publish)
            {
                _notificationController.CollectionPublicationsChanges(shelf.LocalId);
            }
        }

        public void RemovePublicationFromShelf(IPublication publication, IShelf shelf, bool publish = true)
        {
            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            if (shelf == null)
            {
                throw new ArgumentNullException(nameof(shelf));
            }

            ((Shelf) shelf).RemovePublication(publication);
            if (publish)
            {
                _notificationController.CollectionPublicationsChanges(shelf.LocalId);
            }
        }

        /// <summary>
        /// LocalId is read after the write, and the analytics event fires only once the write has
        /// succeeded. Duplicate names are not checked here.
        /// </summary>
        public Guid AddShelf(string shelfName)
        {
            if (shelfName == null)
            {
                throw new ArgumentNullException(nameof(shelfName));
            }

            var newShelf = new Shelf
            {
                Name = shelfName,
            };
            Write(
                () =>
                {
                    Realm.Add(newShelf);
                });
            AnalyticsEvents.CollectionCreated.Publish(shelfName);
            return newShelf.LocalId;
        }

        private void ImportShelfPublications(IShelf shelf, IEnumerable<long> publicationRemoteIds)
        {
            var persistedShelf = ((Shelf)shelf);
            persistedShelf.PublicationList.Clear();
            AddPublications(persistedShelf, publicationRemoteIds);
        }

        /// <summary>
        /// Matching ignores case, and hidden shelves count too, so a removed shelf's name still
        /// reports as taken.
        /// </summary>
        public bool ShelfWithNameExist(string collectionName)
        {
            return Realm.All<Shelf>()
                .Any(s => !string.IsNullOrEmpty(s.Name) &&
                    s.Name.Equals(collectionName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// CollectionRemoved is published even when no shelf has that id.
        /// </summary>
        public void MarkAsRemoved(Guid localId)
        {
            var option = GetShelfById(localId);

            option.MatchSome(shelf =>
            {
                ((Shelf)shelf).MarkAsRemoved();
                AnalyticsEvents.CollectionMarkedAsRemoved.Publish(shelf.Name);
            });

            _notificationController.CollectionRemoved();
        }

        /// <summary>
        /// Unlike MarkAsRemoved, this notifies only when the shelf exists.
        /// </summary>
        public void RevertRemovingCollection(Guid collectionId)
        {
            GetShelfById(collectionId).MatchSome(shelf =>
            {
                ((Shelf)shelf).MarsAsVisible();

                _notificationController.CollectionAdded();
            });
        }

        /// <summary>
        /// DateTimeOffset ticks are 100 ns, so dividing by 10,000 gives the millisecond values
        /// stored on shelves.
        /// </summary>
        private const int Ticks = 10000;

        private readonly IPublicationNotificationController _notificationController;
    }
}
