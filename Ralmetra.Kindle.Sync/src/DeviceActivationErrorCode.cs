namespace Ralmetra.Kindle.Sync;

/// <summary>
/// Kindle activation error codes
/// </summary>
public enum DeviceActivationErrorCode
{
    /// <summary>
    /// No network connection
    /// </summary>
    NoNetworkAvailable,

    /// <summary>
    /// Wrong data exchange
    /// </summary>
    ProtocolError,

    /// <summary>
    /// General error
    /// </summary>
    GeneralError
}
