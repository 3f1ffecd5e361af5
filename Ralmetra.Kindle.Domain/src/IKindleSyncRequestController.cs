/*
 * Declares requesting a full sync, either with a newly returned request id or a supplied one.
 */
namespace Ralmetra.Kindle.Domain;

public interface IKindleSyncRequestController
{
    Guid RequestSyncAll();
    void RequestSyncAll(Guid requestId);
}
