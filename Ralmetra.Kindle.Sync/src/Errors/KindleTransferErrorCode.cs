namespace Ralmetra.Kindle.Sync.Errors;

/// <summary>
/// Copy to device error codes
/// </summary>
public enum KindleTransferErrorCode
{
    /// <summary>
    /// Transfer service is already occupied with other copy request
    /// </summary>
    AlreadyInProgress,

    /// <summary>
    /// General error
    /// </summary>
    GeneralError,
    
    /// <summary>
    /// No network connection error
    /// </summary>
    NoNetwork
}
