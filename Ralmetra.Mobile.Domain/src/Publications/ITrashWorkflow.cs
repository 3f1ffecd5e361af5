/*
 * Moves publications to the trash or restores them. Calls take one local id, one remote id or a
 * list of remote ids, with flags for notification, sync, all formats and handling both synchrobook
 * parts, and a publication's trashed flag can be set directly.
 */
using System;
using System.Collections.Generic;

namespace Ralmetra.Mobile.Domain.Publications
{
    public interface ITrashWorkflow
    {
        void MoveToTrash(Guid publicationId, bool notify = true, bool shouldSync = true, bool allFormats = true);
        void MoveToTrash(long remoteId, bool handleBothPartsOfSynchrobook);
        void MoveToTrash(IEnumerable<long> remotePublicationIds, bool handleBothPartsOfSynchrobook, bool shouldSync = true);
        void RestoreFromTrash(IEnumerable<long> remotePublicationIds, bool shouldSync = true);
        void RestoreFromTrash(long remoteId);
        void MarkAsTrashed(Guid publicationId, bool isTrashed);
    }
}
