/*
 * Moves publications to trash and restores them, identified by remote ids. Moving first removes
 * their content from all devices through the remove-file workflow, then marks in the repository
 * only the local ids whose content removal succeeded. Restoring looks each remote id up and
 * restores those found, without touching content.
 */
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Domain.Publications;

public class KindleTrashWorkflow : IKindleTrashWorkflow
{
    private readonly IKindleRemoveFileWorkflow _kindleRemoveFileWorkflow;
    private readonly IKindleRealmFactory _kindleRealmFactory;

    public KindleTrashWorkflow(IContainer container)
    {
        if (container == null) throw new ArgumentNullException(nameof(container));
        _kindleRemoveFileWorkflow = container.Resolve<IKindleRemoveFileWorkflow>();
        _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
    }

    public void MoveToTrash(IEnumerable<long> remotePublicationIds)
    {
        if (remotePublicationIds == null) throw new ArgumentNullException(nameof(remotePublicationIds));

        // Materialised once so the same list is both logged and passed on.
        var remotePublicationIdsList = remotePublicationIds.ToList();
        this.LogDebug($"{nameof(MoveToTrash)} {nameof(remotePublicationIds)}=[{string.Join(",", remotePublicationIdsList)}]");
        // These are local ids, not remote ids. A remote id that is unknown or whose deletion
        // failed is left out, so that publication is not moved to trash.
        var publicationsToRemove = _kindleRemoveFileWorkflow.RemovePublicationsContentForAllDevices(remotePublicationIdsList)
            .ToList();

        // When nothing was removed, the repository is never opened.
        if (publicationsToRemove.IsEmpty()) return;

        _kindleRealmFactory.UseRepository<IKindlePublicationRepository>(repository =>
        {
            repository.MoveToTrash(publicationsToRemove);
        });
    }

    public void RestoreFromTrash(IEnumerable<long> remotePublicationIds)
    {
        if (remotePublicationIds == null) throw new ArgumentNullException(nameof(remotePublicationIds));

        var publicationIds = remotePublicationIds.ToList();
        this.LogDebug($"{nameof(RestoreFromTrash)} {nameof(remotePublicationIds)}=[{string.Join(",", publicationIds)}]");

        if (publicationIds.IsEmpty()) return;

        _kindleRealmFactory.UseRepository<IKindlePublicationRepository>(repository =>
        {
            // Each remote id is looked up on its own; ids with no matching publication are skipped
            // without error.
            publicationIds.ForEach(remotePublicationId => repository.GetPublicationByRemoteId(remotePublicationId).MatchSome(repository.RestoreFromTrash));
        });
    }
}
