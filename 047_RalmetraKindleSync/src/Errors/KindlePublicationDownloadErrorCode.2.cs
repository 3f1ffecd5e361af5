namespace Ralmetra.Kindle.Sync.Errors;

/// <summary>
/// Kindle publication download error codes
/// </summary>
public enum KindlePublicationDownloadErrorCode
{
    /// <summary>
    /// Publication is already downloaded
    /// </summary>
    AlreadyDownloaded,

    /// <summary>
    /// General error
    /// </summary>
    GeneralError,

    /// <summary>
    /// Maintenance error
    /// </summary>
    MaintenanceError,

    /// <summary>
    /// Publication doesnt exists 
    /// </summary>
    MissingPublication,

    /// <summary>
    /// Staff wasn't received during sync process
    /// </summary>
    NoContentToDownload,
    
    /// <summary>
    /// There is no network connection
    /// </summary>
    NoNetwork,

    /// <summary>
    /// Wrong data exchange
    /// </summary>
    ProtocolError,

    /// <summary>
    /// Synchronization process is in progress
    /// </summary>
    SyncInProgressError,
    
    /// <summary>
    /// Unlimited problem (user no active anymore)
    /// </summary>
    UnlimitedStateError,

    /// <summary>
    /// Wrong password
    /// </summary>
    WrongPasswordError
}
