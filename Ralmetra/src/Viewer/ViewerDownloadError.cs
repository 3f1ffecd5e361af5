using Optional;
using Ralmetra.Mobile.Sync.Errors;

namespace Ralmetra.Viewer
{
    /// <summary>
    /// Why the reader could not download its e-book: the current network needs the user's
    /// permission, or the download failed (with the download's own error when it gave one).
    /// </summary>
    public class ViewerDownloadError : ApplicationError
    {
        private ViewerDownloadError(ViewerDownloadErrorCode errorCode, Option<PublicationDownloadError> downloadError)
        {
            ErrorCode = errorCode;
            DownloadError = downloadError;
        }

        public static ViewerDownloadError RequireNetworkPermission =>
            new ViewerDownloadError(ViewerDownloadErrorCode.RequireNetworkPermission, Option.None<PublicationDownloadError>());

        public static ViewerDownloadError DownloadFailed(Option<PublicationDownloadError> downloadError) =>
            new ViewerDownloadError(ViewerDownloadErrorCode.DownloadFailed, downloadError);

        public ViewerDownloadErrorCode ErrorCode { get; }

        public Option<PublicationDownloadError> DownloadError { get; }

        public override string ToString() => $"{nameof(ErrorCode)}: {ErrorCode}, {nameof(DownloadError)}: {DownloadError}";
    }
}
