/*
 * Accepts review fetch and store requests and returns a new Guid at once. The requests are queued
 * on an Rx subject and handled off the caller's path. Handling runs one action at a time under a
 * lock. Each action builds a client, checks connectivity, calls the review API and maps the status
 * to a ReviewActionResult. That result is published on EventsHub, where listeners match it by the
 * request's Guid. Exceptions from the API become error results instead of reaching the caller.
 */
using System;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Ralmetra.Core.Api3.Reviews.Interfaces;
using Ralmetra.Core.Api3.Reviews.Models;
using Ralmetra.Core.Api3.Reviews.Requests;
using Ralmetra.Core.Api3.Reviews.Results;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Optional;
using Optional.Linq;
using Optional.Unsafe;

namespace Ralmetra.Mobile.Sync.Publications.Reviews
{
    public class ReviewSyncService : IReviewSyncService
    {
        private readonly IRealmFactory _realmFactory;
        private readonly IReviewClientFactory _clientFactory;
        private readonly IConnectivity _connectivity;

        /// <summary>
        /// Public methods push requests here, and the subscription made in the constructor routes
        /// them to HandleAction.
        /// </summary>
        private readonly ISubject<ReviewActionRequest> _actionStreamRequest = new Subject<ReviewActionRequest>();
        /// <summary>
        /// The lock serializes action handling whatever scheduler ObserveOnTask delivers on.
        /// </summary>
        private readonly object _actionSync = new object();

        public ReviewSyncService(IContainer container)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            _realmFactory = container.Resolve<IRealmFactory>();
            _connectivity = container.Resolve<IConnectivity>();
            _clientFactory = container.Resolve<IReviewClientFactory>();
            // Only requests pushed after this subscription exists are handled.
            _actionStreamRequest.ObserveOnTask().Subscribe(HandleAction);
        }

        private void HandleAction(ReviewActionRequest actionRequest)
        {
            lock (_actionSync)
            {
                // A new client is built for each action. None produces an error result with no API
                // call.
                _clientFactory.CreateReviewClient().Match(
                    client =>
                    {
                        switch (actionRequest.Kind)
                        {
                            case ReviewAction.Fetch:
                                HandleFetch(actionRequest, client);
                                break;

                            case ReviewAction.Store:
                                HandleStore(actionRequest, client);
                                break;

                            default:
                                // This throw happens outside HandleFetch's and HandleStore's try
                                // blocks, so it is not turned into an error result.
                                throw new ArgumentOutOfRangeException();
                        }
                    },
                    () => EventsHub.Publish(ReviewActionResult.Error(actionRequest, StringResources.UnableToCreateReviewClient)));
            }
        }

        private void HandleFetch(ReviewActionRequest actionRequest, IReviewApi client)
        {
            try
            {
                // When offline, an error is published and no request is sent.
                if (!_connectivity.IsConnected)
                {
                    EventsHub.Publish(ReviewActionResult.Error(actionRequest, StringResources.ReviewNoNetworkConnection));
                    return;
                }

                var result = client.GetReview(actionRequest.RemoteId);
                switch (result.Status)
                {
                    case ResultStatus.Success:
                    // NotFound counts as success. A null Review becomes None, which signals that
                    // the publication has no review yet.
                    case ResultStatus.NotFound:
                        EventsHub.Publish(ReviewActionResult.Success(
                            actionRequest,
                            result.Review.SomeNotNull()));
                        break;

                    default:
                        EventsHub.Publish(ReviewActionResult.Error(
                            actionRequest,
                            result.ErrorMessage.SomeNotNull().ValueOr(StringResources.sending_request_error)));
                        break;
                }
            }
            catch (Exception ex)
            {
                this.LogWarning("Unable to fetch review", ex);
                // The exception is logged and published inside the error result, and nothing is
                // rethrown into the subscription.
                EventsHub.Publish(ReviewActionResult.Error(actionRequest, ex.LocalizedExceptionMessage(), ex));
            }
        }

        private void HandleStore(ReviewActionRequest actionRequest, IReviewApi client)
        {
            try
            {
                if (!_connectivity.IsConnected)
                {
                    EventsHub.Publish(ReviewActionResult.Error(actionRequest, StringResources.ReviewNoNetworkConnection));
                    return;
                }

                // A None request, meaning the publication is unknown locally or not rated,
                // publishes ReviewUnexpectedError.
                CreateStoreRequest(actionRequest).Match(
                    request =>
                    {
                        var result = client.CreateOrUpdateReview(request);

                        switch (result.Status)
                        {
                            case ResultStatus.Success:
                                EventsHub.Publish(ReviewActionResult.Success(
                                    actionRequest,
                                    result.Review.SomeNotNull()));
                                break;

                            default:
                                EventsHub.Publish(ReviewActionResult.Error(
                                    actionRequest,
                                    result.ErrorMessage.SomeNotNull().ValueOr(() =>
                                        result.Status == ResultStatus.NotFound
                                            ? StringResources.ReviewUnexpectedError
                                            : StringResources.sending_request_error)));
                                break;
                        }
                    },
                    () => EventsHub.Publish(ReviewActionResult.Error(actionRequest, StringResources.ReviewUnexpectedError)));
            }
            catch (Exception ex)
            {
                this.LogWarning("Unable to store review", ex);
                EventsHub.Publish(ReviewActionResult.Error(actionRequest, ex.LocalizedExceptionMessage(), ex));
            }
        }

        private Option<CreateOrUpdateReviewRequest> CreateStoreRequest(ReviewActionRequest actionRequest)
        {
            return _realmFactory.UseRepository<IPublicationRepository, Option<CreateOrUpdateReviewRequest>>(repo =>
            {
                // The publication must exist locally and have a rating above zero; otherwise Where
                // turns it into None. Example: a rating of 0 gives None, so no store request is
                // built.
                var dbModel = repo.GetPublicationByRemoteId(actionRequest.RemoteId)
                    .Where(publication => publication.Rating.Where(rating => rating > 0).HasValue);

                return dbModel.Map(publication =>
                {
                    var request = new CreateOrUpdateReviewRequest
                    {
                        Content = actionRequest.ReviewText.ValueOr(string.Empty)
                    };

                    // Id is set only when updating a known review and is left unset for a new one.
                    actionRequest.ReviewId.MatchSome(reviewId => { request.Id = reviewId; });

                    request.BookId = publication.RemoteId;
                    // Rating is already known to be Some and above zero here, then narrowed to
                    // short.
                    request.Rate = (short)publication.Rating.ValueOrDefault();

                    return request;
                });
            });
        }

        public Guid FetchReviewForPublication(long remoteId)
        {
            // The Guid is created before queueing and returned, so callers can match it to the
            // published result's Request.RequestId.
            var uid = Guid.NewGuid();
            _actionStreamRequest.OnNext(ReviewActionRequest.Fetch(remoteId, uid));
            return uid;
        }

        public Guid StoreReview(long remoteId, string reviewText, Option<Guid> reviewId)
        {
            // Checked here so the caller gets the exception synchronously instead of it being
            // raised during queued handling.
            if (reviewText == null)
                throw new ArgumentNullException(nameof(reviewText));

            var uid = Guid.NewGuid();
            _actionStreamRequest.OnNext(ReviewActionRequest.Store(remoteId, uid, reviewText, reviewId));
            return uid;
        }
    }
}
