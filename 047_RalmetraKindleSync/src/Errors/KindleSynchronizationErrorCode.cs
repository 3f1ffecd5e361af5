namespace Ralmetra.Kindle.Sync.Errors;

/// <summary>
/// Kindle synchronization service error codes
/// </summary>
public enum KindleSynchronizationErrorCode
{
    /// <summary>
    /// Synchronization service is already occupied with other sync request
    /// </summary>
    AlreadyInProgress,

    /// <summary>
    /// Wrong data exchange
    /// </summary>
    ProtocolError,

    /// <summary>
    /// General error
    /// </summary>
    GeneralError,
    
    /// <summary>
    /// No network error
    /// </summary>
    NoNetwork
}
