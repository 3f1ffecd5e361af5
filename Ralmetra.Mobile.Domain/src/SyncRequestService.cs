/*
 * Publishes sync requests on one observable stream. Shelves-and-trash, rating, metadata and
 * text-fragment requests go into separate subjects. The private constructor throttles each
 * subject, so a burst of calls produces a single request once the burst ends. Sync-all requests
 * skip throttling and are pushed at once. A delayed text-fragment request uses its own timer. One
 * lazily created instance serves both interfaces.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Mobile.Domain
{
    public class SyncRequestService : ISyncRequestController, ISyncRequestService
    {
        /// <summary>
        /// Lazy's default mode is thread-safe, so concurrent first accesses still build only one
        /// instance. The private constructor blocks other construction.
        /// </summary>
        private static readonly Lazy<SyncRequestService> LazyInstance = new(() => new SyncRequestService());

        public static SyncRequestService Instance => LazyInstance.Value;

        private readonly TimeSpan _shelvesSynchronizationDelay = TimeSpan.FromSeconds(15);
        private readonly TimeSpan _ratingsSynchronizationDelay = TimeSpan.FromSeconds(5);
        private readonly TimeSpan _metaSynchronizationDelay = TimeSpan.FromSeconds(10);
        private readonly TimeSpan _textFragmentSynchronizationDelay = TimeSpan.FromSeconds(10);

        private readonly ISubject<Unit> _shelvesAndTrashSyncRequiredStream = new Subject<Unit>();
        private readonly ISubject<Unit> _ratingsSyncRequiredStream = new Subject<Unit>();
        private readonly ISubject<Unit> _metaSyncRequiredStream = new Subject<Unit>();
        private readonly ISubject<Guid> _textFragmentsSyncRequiredStream = new Subject<Guid>();

        /// <summary>
        /// A plain Subject keeps no history, so subscribers only see requests sent after they
        /// subscribe.
        /// </summary>
        private readonly ISubject<SyncRequest> _syncRequestedStream = new Subject<SyncRequest>();

        private SyncRequestService()
        {
            // Throttle emits only after the delay passes with no new signal. For example, shelf
            // requests at 0 s, 4 s and 9 s give a single request at about 24 s. The subscriptions
            // are never disposed and live as long as the singleton.
            _shelvesAndTrashSyncRequiredStream.AsObservable()
                .Throttle(_shelvesSynchronizationDelay)
                .RunInTaskObserveOnTask()
                .Subscribe(_ => SendSyncShelvesRequest());

            _ratingsSyncRequiredStream.AsObservable()
                .Throttle(_ratingsSynchronizationDelay)
                .RunInTaskObserveOnTask()
                .Subscribe(_ => SendSyncRatingsRequest());

            _metaSyncRequiredStream.AsObservable()
                .Throttle(_metaSynchronizationDelay)
                .RunInTaskObserveOnTask()
                .Subscribe(_ => SendSyncMetaRequest());

            // One throttled stream is shared by every publication ID, and only the last value is
            // emitted. Requests for publication A and then B within 10 s produce a request for B
            // only.
            _textFragmentsSyncRequiredStream.AsObservable()
                .Throttle(_textFragmentSynchronizationDelay)
                .RunInTaskObserveOnTask()
                .Subscribe(SendSyncTextFragmentsRequest);
        }

        /// <summary>
        /// Each throttled send gets a new request ID, so callers of the throttled methods cannot
        /// correlate the result with their call.
        /// </summary>
        private void SendSyncMetaRequest()
        {
            _syncRequestedStream.OnNext(SyncRequest.SyncMetaRequest(Guid.NewGuid()));
        }

        private void SendSyncRatingsRequest()
        {
            _syncRequestedStream.OnNext(SyncRequest.SyncRatingsRequest(Guid.NewGuid()));
        }

        private void SendSyncTextFragmentsRequest(Guid localId)
        {
            _syncRequestedStream.OnNext(SyncRequest.SyncTextFragmentsRequest(localId, Guid.NewGuid()));
        }

        /// <summary>
        /// AsObservable hides the subject, so consumers can subscribe but cannot push requests
        /// themselves.
        /// </summary>
        public IObservable<SyncRequest> SyncRequestedStream => _syncRequestedStream.AsObservable();

        private void SendSyncShelvesRequest()
        {
            SyncRequest syncRequest = SyncRequest.SyncShelvesAndTrashRequest(Guid.NewGuid());
            _syncRequestedStream.OnNext(syncRequest);
        }

        /// <summary>
        /// Uses the caller's ID so the caller can match the resulting sync to its request.
        /// </summary>
        public void RequestSyncAll(Guid requestId)
        {
            _syncRequestedStream.OnNext(SyncRequest.SyncAllRequest(requestId));
        }

        /// <summary>
        /// The ID comes from SyncAllRequest and is returned so the caller can track the sync it
        /// started.
        /// </summary>
        public Guid RequestSyncAll()
        {
            var syncRequest = SyncRequest.SyncAllRequest();
            _syncRequestedStream.OnNext(syncRequest);
            return syncRequest.RequestId;
        }

        public void RequestSyncShelvesAndTrash()
        {
            _shelvesAndTrashSyncRequiredStream.OnNext(default(Unit));
        }

        public void RequestSyncRating()
        {
            _ratingsSyncRequiredStream.OnNext(default(Unit));
        }

        public void RequestSyncPublicationMeta()
        {
            _metaSyncRequiredStream.OnNext(default(Unit));
        }

        public void RequestSyncPublicationTextFragments(Guid localId)
        {
            _textFragmentsSyncRequiredStream.OnNext(localId);
        }

        /// <summary>
        /// Bypasses the throttled stream. Each call starts its own timer and sends its own request
        /// for this ID after the delay, so separate calls are never merged.
        /// </summary>
        public void RequestSyncPublicationTextFragments(Guid localId, TimeSpan delay)
        {
            Observable.Timer(delay)
                .RunInTaskObserveOnTask()
                .Subscribe(_ => SendSyncTextFragmentsRequest(localId));
        }
    }
}
