/*
 * Publishes sync requests as an observable stream of SyncRequest values.
 */
using System;

namespace Ralmetra.Mobile.Domain
{
    public interface ISyncRequestService
    {
        IObservable<SyncRequest> SyncRequestedStream { get; }
    }
}
