namespace Ralmetra.Kindle.Sync.Errors;

/// <summary>
/// Kindle login error codes
/// </summary>
public enum KindleCheckLoginErrorCode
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
    GeneralError,

    /// <summary>
    /// Check password error
    /// </summary>
    WrongPassword
}
