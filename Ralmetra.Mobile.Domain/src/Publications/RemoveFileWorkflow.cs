using System;
using System.Collections.Generic;
using System.Linq;
using Optional;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Domain.Publications
{
    /// <summary>
    /// Deletes the downloaded files of publications (by local or remote id), with the linked part of
    /// a synchrobook when asked. A publication marked as file-removed is held in CurrentlyRemoving
    /// until its removal runs or is reverted, so the shelf shows it as not downloaded meanwhile; a
    /// removal by local id ends with the publication's refresh, so the lists read it again.
    /// </summary>
    public class RemoveFileWorkflow : IRemoveFileWorkflow
    {
        private static readonly Lazy<RemoveFileWorkflow> LazyInstance = new(() => new RemoveFileWorkflow(IoCContainer.Instance));

        private readonly IRealmFactory _realmFactory;
        private readonly IPublicationContentService _contentService;
        private readonly IPublicationNotificationController _notificationController;
        private readonly HashSet<Guid> _currentlyRemoving = new();

        public RemoveFileWorkflow(IContainer container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));

            _realmFactory = container.Resolve<IRealmFactory>();
            _contentService = container.Resolve<IPublicationContentService>();
            _notificationController = container.Resolve<IPublicationNotificationController>();
        }

        public static RemoveFileWorkflow Instance => LazyInstance.Value;

        /// <summary>
        /// A copy, so callers can read it while removals go on.
        /// </summary>
        public ISet<Guid> CurrentlyRemoving
        {
            get
            {
                lock (_currentlyRemoving)
                {
                    return new HashSet<Guid>(_currentlyRemoving);
                }
            }
        }

        public void MarkAsFileRemoved(Guid publicationId)
        {
            lock (_currentlyRemoving)
            {
                _currentlyRemoving.Add(publicationId);
            }
        }

        public void RevertRemovingFiles(Guid publicationId)
        {
            lock (_currentlyRemoving)
            {
                _currentlyRemoving.Remove(publicationId);
            }
        }

        public void RemovePublicationContent(Guid publicationId, bool handleBothPartsOfSynchrobook = true)
        {
            this.LogDebug($"{nameof(RemovePublicationContent)} {nameof(publicationId)}={publicationId}");
            _realmFactory.WithRealm(realm =>
                _realmFactory.GetById<IPublication>(realm, publicationId)
                    .MatchSome(publication => RemoveContent(publication, handleBothPartsOfSynchrobook)));
            RevertRemovingFiles(publicationId);
            _notificationController.PublicationForceRefresh(publicationId);
        }

        /// <summary>
        /// Returns the local ids of the publications (and linked parts) whose files all went; an
        /// unknown remote id is skipped.
        /// </summary>
        public IEnumerable<Guid> RemovePublicationContent(IEnumerable<long> remotePublicationIds, bool handleBothPartsOfSynchrobook = true)
        {
            if (remotePublicationIds == null) throw new ArgumentNullException(nameof(remotePublicationIds));

            var publicationIds = remotePublicationIds.ToList();
            if (publicationIds.IsEmpty()) return Enumerable.Empty<Guid>();

            // ToList runs the deletes while the realm is still open.
            return _realmFactory.WithRealm(realm =>
            {
                var repository = _realmFactory.GetRealmRepository<IPublicationRepository>(realm);
                return publicationIds
                    .SelectMany(remoteId => repository.GetPublicationByRemoteId(remoteId)
                        .Map(publication => RemoveContent(publication, handleBothPartsOfSynchrobook))
                        .ValueOr(Enumerable.Empty<Guid>()))
                    .Distinct()
                    .ToList();
            });
        }

        private IEnumerable<Guid> RemoveContent(IPublication publication, bool handleBothPartsOfSynchrobook)
        {
            var publications = new List<IPublication> { publication };
            if (handleBothPartsOfSynchrobook && publication.IsSynchrobook)
            {
                var linked = publication.IsEbook
                    ? ((IEbook)publication).LinkedAudiobook.Map(audiobook => (IPublication)audiobook)
                    : ((IAudiobook)publication).LinkedEbook.Map(ebook => (IPublication)ebook);
                linked.MatchSome(publications.Add);
            }

            return publications
                .Where(item => _contentService.DeletePublicationContent(item).All(result => result.HasValue))
                .Select(item => item.LocalId)
                .ToList();
        }
    }
}
