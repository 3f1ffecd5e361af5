/*
 * Exposes sync requests as an observable stream that consumers subscribe to.
 */
namespace Ralmetra.Kindle.Domain;

#nullable enable

public interface IKindleSyncRequestService
{
    IObservable<KindleSyncRequest> SyncRequestedStream { get; }
}
