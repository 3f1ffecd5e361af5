/*
 * Removes publication content by looking publications up in a repository opened through the realm
 * factory and passing each one to the content service for deletion. The single-device path looks a
 * publication up by local id and does not return the deletion result. The all-devices path looks
 * publications up by remote id inside one realm and returns the local ids of those whose deletion
 * succeeded, which the trash workflow then marks as trashed.
 */
using System.Reactive;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Domain.Publications;

public class KindleRemoveFileWorkflow : IKindleRemoveFileWorkflow
{
    private readonly IKindleRealmFactory _kindleRealmFactory;
    private readonly IKindlePublicationContentService _kindlePublicationContentService;

    /// <summary>
    /// Both dependencies are resolved once here, so a null container fails at construction rather
    /// than on first use.
    /// </summary>
    public KindleRemoveFileWorkflow(IContainer container)
    {
        if (container == null) throw new ArgumentNullException(nameof(container));

        _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
        _kindlePublicationContentService = container.Resolve<IKindlePublicationContentService>();
    }

#region RemovePublicationContentForDevice

    public void RemovePublicationContentForDevice(Guid publicationId, KindleDeviceSerialNumber kindleDeviceSerialNumber)
    {
        if (kindleDeviceSerialNumber == null) throw new ArgumentNullException(nameof(kindleDeviceSerialNumber));

        _kindleRealmFactory.UseRepository<IKindlePublicationRepository>(repository =>
        {
            var publication = repository.GetById(publicationId);
            // An unknown local id does nothing, and the content service's Option result is not
            // passed back to the caller.
            publication.MatchSome(publication =>
            {
                _kindlePublicationContentService.DeletePublicationContentForDevice(publication, kindleDeviceSerialNumber);
            });
        });
    }

#endregion

#region RemovePublicationsContentForAllDevices

    public IEnumerable<Guid> RemovePublicationsContentForAllDevices(IEnumerable<long> remotePublicationIds)
    {
        if (remotePublicationIds == null) throw new ArgumentNullException(nameof(remotePublicationIds));

        // Materialised once so the input is enumerated a single time; an empty list returns early
        // without opening a realm.
        var publicationIds = remotePublicationIds.ToList();
        if (publicationIds.IsEmpty()) return Enumerable.Empty<Guid>();

        return _kindleRealmFactory.WithRealm(realm =>
        {
            var publicationRepository = _kindleRealmFactory.GetRealmRepository<IKindlePublicationRepository>(realm);

            // Guid.Empty marks both a missing publication and a failed deletion. For remote ids
            // [10, 20, 30], where 20 is not found and 30's deletion fails, the result holds only
            // 10's local id. The trailing ToList runs every lookup and deletion before the lambda
            // returns.
            return publicationIds
                .Select(remotePublicationId =>
                    publicationRepository.GetPublicationByRemoteId(remotePublicationId)
                        .Map(publication => RemovePublicationContentForAllDevices(publication))
                        .ValueOr(Guid.Empty))
                .Where(removedId => removedId != Guid.Empty)
                .ToList();
        });
    }

    /// <summary>
    /// Maps success to the publication's local id and failure to Guid.Empty; the exception itself
    /// is dropped.
    /// </summary>
    private Guid RemovePublicationContentForAllDevices(IKindlePublication publication)
    {
        return _kindlePublicationContentService.DeletePublicationContentForAllDevices(publication)
            .Match(_ => publication.LocalId, _ => Guid.Empty);
    }

#endregion
}
