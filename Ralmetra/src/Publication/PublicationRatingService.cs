/*
 * Saves a user's rating for a publication and answers whether it can be rated and whether it
 * already has been. Writes run through PublishSyncRequired in one realm scope, and a rating sync
 * is requested only when the repository call returns true. Samples, local-only and manual
 * publications are never rateable, and the WasRated check counts them as already rated.
 */
using Ralmetra.Mobile.Db.DataAccess;
using Optional;
using System;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Publication
{
    public class PublicationRatingService : IPublicationRatingService
    {
        private static readonly Lazy<IPublicationRatingService> _instance =
            new Lazy<IPublicationRatingService>(() => new PublicationRatingService(IoCContainer.Instance));

        public static IPublicationRatingService Instance
        {
            get { return _instance.Value; }
        }

        private readonly IRealmFactory _realmFactory;
        private readonly ISyncRequestController _syncRequestController;

        private PublicationRatingService(IContainer container)
        {
            _realmFactory = container.Resolve<IRealmFactory>();
            _syncRequestController = container.Resolve<ISyncRequestController>();
        }

        public static IPublicationRatingService Create(IContainer container)
        {
            // Unlike the meta service's Create, this passes the container on without a null check.
            return new PublicationRatingService(container);
        }

        public void UpdateRating(Guid publicationId, int rating)
        {
            PublishSyncRequired(repo => repo.UpdateRating(publicationId, rating));
        }

        public bool CanBeRated(Guid publicationId)
        {
            // A publication that cannot be found gives false.
            return _realmFactory.GetById<IPublication, bool>(publicationId, CanBeRated).ValueOr(false);
        }

        public bool WasRated(Option<Guid> publicationOptionId)
        {
            // No id gives false. An id whose publication cannot be found gives true. A found
            // publication gives true when it is unrateable or already has a Rating.
            return publicationOptionId.Match(
                publicationId => _realmFactory.GetById<IPublication, bool>(publicationId, WasRated).ValueOr(true),
                () => false);
        }

        private bool CanBeRated(IPublication publication)
        {
            return !publication.IsSample && !publication.IsLocalOnly && !publication.IsManual;
        }

        private bool WasRated(IPublication publication)
        {
            // For example, a sample with no rating still returns true here, because CanBeRated is
            // false for it.
            return !CanBeRated(publication) || publication.Rating.HasValue;
        }

        private void PublishSyncRequired(Func<IPublicationWriteRepository, bool> action)
        {
            if (_realmFactory.WithRealm(realm =>
            {
                var repo = _realmFactory.GetRealmRepository<IPublicationWriteRepository>(realm);

                return action(repo);
            }))
            {
                // Runs only after the realm call has finished and only when the action reported
                // true.
                _syncRequestController.RequestSyncRating();
            }
        }
    }
}
