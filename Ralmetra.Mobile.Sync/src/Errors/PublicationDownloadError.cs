/*
 * Models a failed publication download as a DownloadErrorCode that may carry an exception, a text
 * message or a wrapped AudioDownloadError. SyncError converts a SynchronizationError into one of
 * these codes. ErrorMessage then turns the stored code and payload into a localized string for
 * display, falling back to StringResources texts when nothing more specific is present. Equality
 * and hashing consider only the code, so payloads never affect comparisons.
 */
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.Localization;
using System;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Mobile.Sync.Errors
{
    public class PublicationDownloadError : ApplicationError
    {
        public enum DownloadErrorCode
        {
            MissingPublication,
            NoContentToDownload,
            NoNetwork,
            ProtocolError,
            GeneralError,
            SyncInProgressError,
            UnlimitedStateError,
            AlreadyDownloaded,
            WrongPasswordError,
            AudioDownloadError,
            MaintenanceError,
            LicenseExpired,
        }

        /// <summary>
        /// Set only by the audio constructor; ErrorMessage reads it only for the AudioDownloadError
        /// code.
        /// </summary>
        private Option<AudioDownloadError> _audioDownloadError;

        /// <summary>
        /// Each of these properties builds a new instance per read; compare them with == or Equals,
        /// which look at the code alone.
        /// </summary>
        public static PublicationDownloadError NoContentToDownloadError =>
            new PublicationDownloadError(DownloadErrorCode.NoContentToDownload);

        public static PublicationDownloadError AlreadyDownloadedError => new PublicationDownloadError(DownloadErrorCode.AlreadyDownloaded);

        public static PublicationDownloadError NoNetworkError =>
            new PublicationDownloadError(DownloadErrorCode.NoNetwork);

        public static PublicationDownloadError SyncInProgressError
            => new PublicationDownloadError(DownloadErrorCode.SyncInProgressError);

        public static PublicationDownloadError LicenseExpired => new PublicationDownloadError(DownloadErrorCode.LicenseExpired);
        public static PublicationDownloadError MissingPublicationError => new PublicationDownloadError(DownloadErrorCode.MissingPublication);

        /// <summary>
        /// Keeps the given text for ErrorMessage to show; a null text ends up as the
        /// unspecified-error string.
        /// </summary>
        public static PublicationDownloadError UnlimitedStateError(string error) =>
            new PublicationDownloadError(DownloadErrorCode.UnlimitedStateError, error);

        public static PublicationDownloadError WrongPassword => new PublicationDownloadError(DownloadErrorCode.WrongPasswordError);

        public DownloadErrorCode ErrorCode { get; }

        /// <summary>
        /// Filled by the string constructor, used for the UnlimitedStateError and MaintenanceError
        /// codes.
        /// </summary>
        private Option<string> _errorMessage = Option.None<string>();
        /// <summary>
        /// Private, so a maintenance error is reachable only through SyncError.
        /// </summary>
        private static PublicationDownloadError MaintenanceError(string message)
            => new PublicationDownloadError(DownloadErrorCode.MaintenanceError, message);

        public static PublicationDownloadError ProtocolError(ProtocolException exception)
        {
            return new PublicationDownloadError(DownloadErrorCode.ProtocolError, exception);
        }

        public static PublicationDownloadError GeneralError(Exception exception)
        {
            return new PublicationDownloadError(DownloadErrorCode.GeneralError, exception);
        }

        /// <summary>
        /// Checks the flags in a fixed order and returns on the first one set, so a
        /// SynchronizationError reporting several flags maps to the earliest. For example, wrong
        /// password wins over no network.
        /// </summary>
        public static PublicationDownloadError SyncError(SynchronizationError error)
        {
            if (error.IsWrongPasswordError)
                return WrongPassword;
            if (error.IsLicenseExpiredError)
                return LicenseExpired;
            if (error.IsMaintenanceError)
                return MaintenanceError(
                    error.Exception.Map(e => e.Message)
                        .ValueOr(StringResources.DefaultMaintenanceOnServerErrorMessage));
            if (error.IsGeneralError)
                return GeneralError(error.Exception.ValueOrFailure());
            if (error.IsProtocolError)
                return ProtocolError(error.ProtocolException.ValueOrFailure());
            if (error.IsNoNetworkError)
                return NoNetworkError;
            if (error.IsAlreadyInProgressError)
                return SyncInProgressError;

            // Any unmatched error still becomes a GeneralError, with the sync error's text wrapped
            // in a new exception so the message path can read it.
            return GeneralError(new Exception(error.ToString()));
        }

        public static PublicationDownloadError AudioDownloadError(AudioDownloadError audioDownloadError)
        {
            return new PublicationDownloadError(audioDownloadError);
        }

        private PublicationDownloadError(DownloadErrorCode code, Exception exception) : base(exception)
        {
            this.ErrorCode = code;
        }

        private PublicationDownloadError(DownloadErrorCode code)
        {
            this.ErrorCode = code;
        }

        private PublicationDownloadError(DownloadErrorCode code, string errorMessage)
        {
            this.ErrorCode = code;
            this._errorMessage = errorMessage.SomeNotNull();
        }

        /// <summary>
        /// Keeps the whole audio error, though ErrorMessage uses only its exception.
        /// </summary>
        private PublicationDownloadError(AudioDownloadError audioDownloadError)
        {
            this.ErrorCode = DownloadErrorCode.AudioDownloadError;
            this._audioDownloadError = Option.Some(audioDownloadError);
        }

        /// <summary>
        /// Picks a user-facing string per code. Codes without a case, such as AlreadyDownloaded,
        /// reach default and throw NotSupportedException, so each enum value shown must keep a
        /// matching case here to avoid the throw.
        /// </summary>
        public string ErrorMessage()
        {
            switch (this.ErrorCode)
            {
                case DownloadErrorCode.ProtocolError:
                case DownloadErrorCode.GeneralError:
                case DownloadErrorCode.WrongPasswordError:
                    // WrongPassword is built through the code-only constructor and gets here
                    // without its own exception, so it falls back to the unspecified-error text.
                    // Protocol and general errors use the localized exception message.
                    return this.Exception.Map(ex => ex.LocalizedExceptionMessage())
                        .ValueOr(StringResources.BookDownloadUnspeciedError);
                case DownloadErrorCode.MissingPublication:
                case DownloadErrorCode.NoContentToDownload:
                case DownloadErrorCode.SyncInProgressError:
                    return StringResources.BookDownloadUnspeciedError;
                case DownloadErrorCode.NoNetwork:
                    return StringResources.BookDownloadNoNetwork;
                case DownloadErrorCode.UnlimitedStateError:
                    return _errorMessage.ValueOr(StringResources.BookDownloadUnspeciedError);
                case DownloadErrorCode.AudioDownloadError:
                    // When the wrapped audio error yields no exception, the unspecified-error text
                    // is returned.
                    return this._audioDownloadError
                        .FlatMap(x => x.Exception)
                        .Map(x => x.LocalizedExceptionMessage())
                        .ValueOr(StringResources.BookDownloadUnspeciedError);
                case DownloadErrorCode.MaintenanceError:
                    // Holds the server message or the default chosen in SyncError.
                    return this._errorMessage.ValueOr(StringResources.DefaultMaintenanceOnServerErrorMessage);

                case DownloadErrorCode.LicenseExpired:
                    return StringResources.BookLicenseExpiredDownloadImpossible;
                default:
                    throw new NotSupportedException($"downloadError errorCode {this.ErrorCode} is not supported");
            }
        }

        private bool Equals(PublicationDownloadError other)
        {
            // Payloads are ignored, so two AudioDownloadError wrappers around different audio
            // failures compare equal.
            return this.ErrorCode == other.ErrorCode;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Exact runtime type required, so subclasses never match.
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((PublicationDownloadError) obj);
        }

        public override int GetHashCode()
        {
            // Ordinal of the code, e.g. MaintenanceError gives 10.
            return (int) this.ErrorCode;
        }

        public static bool operator ==(PublicationDownloadError x, PublicationDownloadError y)
        {
            // object.Equals makes this null-safe before the typed comparison runs.
            return Equals(x, y);
        }

        public static bool operator !=(PublicationDownloadError x, PublicationDownloadError y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            return $"{base.ToString()}, {nameof(this.ErrorCode)}: {this.ErrorCode}";
        }
    }
}
