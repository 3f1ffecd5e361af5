namespace Ralmetra.Kindle.Sync.Errors;

/// <summary>
/// Kindle device recycle error codes
/// </summary>
public enum KindleRecycleDeviceErrorCode
{
    /// <summary>
    /// Manager is already occupied with other recycle request
    /// </summary>
    AlreadyInProgress,

    /// <summary>
    /// Device is not recognized
    /// </summary>
    DeviceIsNotActivated,

    /// <summary>
    /// Wrong data exchange
    /// </summary>
    ProtocolError,

    /// <summary>
    /// General error
    /// </summary>
    GeneralError,

    /// <summary>
    /// Device was not recycled on server
    /// </summary>
    RecycleError
}
