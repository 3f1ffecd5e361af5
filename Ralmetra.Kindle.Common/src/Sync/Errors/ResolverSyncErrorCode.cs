/*
 * Enumerates the error codes a resolver sync can report, one per failure case.
 */
namespace Ralmetra.Kindle.Common.Sync.Errors
{
    public enum ResolverSyncErrorCode
    {
        AlreadyInProgress,
        ExistingDataUnexpired,
        PendingDataUnexpired,
        NoNetworkAvailable,
        ResolverEmptyResponse,
        GeneralError
    }
}
