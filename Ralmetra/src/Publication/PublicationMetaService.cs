/*
 * Marks publications read or unread in the local database and requests a publication-metadata sync
 * only when the repository reports true. The service is reachable as a lazily created singleton
 * built on the global container, or through Create with a supplied container. Both operations pass
 * through PublishSyncRequired, which runs the repository call in one realm scope and uses its
 * boolean to decide on the sync request.
 */
using Ralmetra.Mobile.Db.DataAccess;
using System;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Publication
{
    public class PublicationMetaService : IPublicationMetaService
    {
        private static readonly Lazy<IPublicationMetaService> _instance =
            new Lazy<IPublicationMetaService>(() => new PublicationMetaService(IoCContainer.Instance));

        public static IPublicationMetaService Instance
        {
            get { return _instance.Value; }
        }

        private readonly IRealmFactory _realmFactory;
        private readonly ISyncRequestController _syncRequestController;

        /// <summary>
        /// No null check is done here; Create performs it, and Instance always supplies
        /// IoCContainer.Instance.
        /// </summary>
        private PublicationMetaService(IContainer container)
        {
            _realmFactory = container.Resolve<IRealmFactory>();
            _syncRequestController = container.Resolve<ISyncRequestController>();
        }

        public static IPublicationMetaService Create(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            return new PublicationMetaService(container);
        }

        public void MarkAsRead(Guid publicationId)
        {
            PublishSyncRequired(repo => repo.MarkAsRead(publicationId));            
        }

        public void MarkAsUnread(Guid publicationId)
        {
            PublishSyncRequired(repo => repo.MarkAsUnread(publicationId));
        }

        /// <summary>
        /// The sync request is made only after WithRealm has returned, so it always follows the
        /// repository call. When the action returns false, no sync is requested.
        /// </summary>
        private void PublishSyncRequired(Func<IPublicationWriteRepository, bool> action)
        {
            if (_realmFactory.WithRealm(realm =>
            {
                var repo = _realmFactory.GetRealmRepository<IPublicationWriteRepository>(realm);

                return action(repo);
            }))
            {
                _syncRequestController.RequestSyncPublicationMeta();
            }
        }
    }
}
