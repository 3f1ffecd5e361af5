/*
 * Write side of publication change signals. Each method raises one kind of change and carries the
 * Guid of a publication, collection or audio chapter where the signal concerns a single item. Init
 * takes no arguments and is declared next to the signal methods.
 */
using System;

namespace Ralmetra.Mobile.Db.Publications
{
    public interface IPublicationNotificationController
    {
        void StopDownloadRequest(Guid publicationId);

        void TrashesChanges();

        void CollectionPublicationsChanges(Guid collectionId);

        void PublicationForceRefresh(Guid publicationId);

        void CollectionRemoved();

        void CollectionAdded();

        void SynchrobookCreated();

        void RefreshAudioChapter(Guid audioChapterLocalId);

        void NotifyTextFragmentsChanged();

        void Init();
    }
}
