/*
 * Error codes a synchronization can report, including a missing network.
 */
namespace Ralmetra.Mobile.Sync.Errors;

public enum SynchronizationErrorCode
{
    AlreadyInProgress,
    ProtocolError,
    GeneralError,
    NoNetwork
}
