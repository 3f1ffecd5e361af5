/*
 * Declares moving publications, named by remote id, to trash and restoring them.
 */
namespace Ralmetra.Kindle.Domain.Publications;

public interface IKindleTrashWorkflow
{
    void MoveToTrash(IEnumerable<long> remotePublicationIds);
    void RestoreFromTrash(IEnumerable<long> remotePublicationIds);
}
