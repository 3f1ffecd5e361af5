/*
 * Translates an audio download error into the matching publication download error, one error code
 * at a time.
 */
using System;
using Optional.Unsafe;

namespace Ralmetra.Mobile.Sync.Errors
{
    public static class AudioDownloadErrorExtensions
    {
        public static PublicationDownloadError ToPublicationDownloadError(this AudioDownloadError error)
        {
            switch (error.ErrorCode)
            {
                case AudioDownloadError.DownloadErrorCode.MissingAudio:
                    return PublicationDownloadError.MissingPublicationError;
                case AudioDownloadError.DownloadErrorCode.NoNetwork:
                    return PublicationDownloadError.NoNetworkError;
                case AudioDownloadError.DownloadErrorCode.ProtocolError:
                    // ValueOrFailure throws if the error carries no exception, and the cast throws
                    // if the held exception is not a ProtocolException.
                    return PublicationDownloadError.ProtocolError(error.Exception
                        .Map(e => (Ralmetra.Core.Comm.Exceptions.ProtocolException)e).ValueOrFailure());
                case AudioDownloadError.DownloadErrorCode.GeneralError:
                    // This also throws when no exception is attached, so GeneralError codes must
                    // always carry one.
                    return PublicationDownloadError.GeneralError(error.Exception.ValueOrFailure());
                case AudioDownloadError.DownloadErrorCode.AlreadyDownloaded:
                    return PublicationDownloadError.AlreadyDownloadedError;
                case AudioDownloadError.DownloadErrorCode.LicenseExpired:
                    return PublicationDownloadError.LicenseExpired;
                default:
                    // Any code not listed above throws instead of being mapped to some default
                    // error.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
