/*
 * Error codes a resolver sync can report.
 */
namespace Ralmetra.Mobile.Sync.Errors;

public enum ResolverSyncErrorCode
{
    AlreadyInProgress,
    ExistingDataUnexpired,
    PendingDataUnexpired,
    NoNetworkAvailable,
    ResolverEmptyResponse,
    GeneralError
}
