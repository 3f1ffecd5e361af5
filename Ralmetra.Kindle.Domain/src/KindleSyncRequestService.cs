/*
 * Broadcasts sync-all requests to subscribers of SyncRequestedStream through one Rx subject.
 * OnNext pushes each request on the caller's thread, and a subscriber that attaches later does not
 * see earlier requests.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Kindle.Domain
{
    public class KindleSyncRequestService : IKindleSyncRequestService, IKindleSyncRequestController
    {
        /// <summary>
        /// Returns the generated request id so the caller can match it in the stream.
        /// </summary>
        public System.Guid RequestSyncAll()
        {
            var request = KindleSyncRequest.SyncAll();
            _syncRequestedStream.OnNext(request);

            return request.RequestId;
        }

        public void RequestSyncAll(Guid requestId)
        {
            _syncRequestedStream.OnNext(KindleSyncRequest.SyncAll(requestId));
        }

        public IObservable<KindleSyncRequest> SyncRequestedStream => _syncRequestedStream.AsObservable();

        private readonly ISubject<KindleSyncRequest> _syncRequestedStream = new Subject<KindleSyncRequest>();

    }
}
