/*
 * Removes publication files by local id or by a list of remote ids, by default for both
 * synchrobook parts. It can also mark files removed, revert that, and expose the ids currently
 * being removed.
 */
using System;
using System.Collections.Generic;

namespace Ralmetra.Mobile.Domain.Publications
{
    public interface IRemoveFileWorkflow
    {
        void RemovePublicationContent(Guid publicationId, bool handleBothPartsOfSynchrobook = true);
        IEnumerable<Guid> RemovePublicationContent(IEnumerable<long> remotePublicationIds, bool handleBothPartsOfSynchrobook = true);
        void MarkAsFileRemoved(Guid publicationId);
        void RevertRemovingFiles(Guid publicationId);
        ISet<Guid> CurrentlyRemoving { get; }
    }
}
