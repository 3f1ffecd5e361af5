/*
 * Contract for managing collections. It covers merging a synchrobook's shelves, adding, removing,
 * toggling and restoring a publication's membership, and creating, removing, restoring and
 * renaming a collection.
 */
using System;

namespace Ralmetra.Mobile.Domain.Collections
{
    public interface ICollectionService
    {
        void MergeSynchrobookCollections(Guid ebookId, Guid audiobookId, bool shouldSync);
        /// <summary>
        /// Toggles membership. Like the other membership calls, it returns false when the
        /// publication or the collection is not found.
        /// </summary>
        bool AddOrRemoveBookFromCollection(Guid collectionId, Guid publicationId);
        bool RemovePublicationFromCollection(Guid collectionId, Guid publicationId);
        bool AddPublicationToCollection(Guid collectionId, Guid publicationId);
        bool RestorePublicationToCollection(Guid collectionId, Guid publicationId);
        Guid CreateCollection(string collectionName);
        void RemoveCollection(Guid collectionId);
        void RevertRemovingCollection(Guid collectionId);
        void RenameCollection(Guid collectionId, string newName);
    }
}
