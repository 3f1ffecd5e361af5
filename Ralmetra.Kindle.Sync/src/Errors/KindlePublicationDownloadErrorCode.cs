/*
 * Lists the download failure codes; the error's GetHashCode casts these to int, so their order
 * sets the hash values.
 */
namespace Ralmetra.Kindle.Sync.Errors
{
    public enum KindlePublicationDownloadErrorCode
    {
        NoContentToDownload,
        SyncInProgressError,
        UnlimitedStateError,
        MaintenanceError,

        AlreadyDownloaded,
        MissingPublication,
        NoNetwork,
        ProtocolError,
        WrongPasswordError,

        GeneralError
    }
}
