/*
 * Describes why downloading a publication failed, holding one code and, depending on the factory,
 * either a causing exception or a server message. SyncError turns a synchronization failure into
 * this type by testing its predicates in a fixed order. Equality and hashing use the code only.
 * IsContentPreparingError inspects the protocol exception carried by the base class.
 */
using System;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Kindle.Domain.Extensions;
using Ralmetra.Mobile.Localization;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Kindle.Sync.Errors
{
    public class KindlePublicationDownloadError : KindleApplicationError
    {
        /// <summary>
        /// Private; it is reached only from SyncError, where the message comes from the sync
        /// error's exception.
        /// </summary>
        private static KindlePublicationDownloadError MaintenanceError(string message) => new(KindlePublicationDownloadErrorCode.MaintenanceError, message);

        public static KindlePublicationDownloadError AlreadyDownloadedError => new(KindlePublicationDownloadErrorCode.AlreadyDownloaded);

        public static KindlePublicationDownloadError MissingPublicationError => new(KindlePublicationDownloadErrorCode.MissingPublication);

        public static KindlePublicationDownloadError NoContentToDownloadError => new(KindlePublicationDownloadErrorCode.NoContentToDownload);

        public static KindlePublicationDownloadError NoNetworkError => new(KindlePublicationDownloadErrorCode.NoNetwork);

        public static KindlePublicationDownloadError SyncInProgressError => new(KindlePublicationDownloadErrorCode.SyncInProgressError);

        public static KindlePublicationDownloadError UnlimitedStateError => new(KindlePublicationDownloadErrorCode.UnlimitedStateError);

        public static KindlePublicationDownloadError WrongPassword => new(KindlePublicationDownloadErrorCode.WrongPasswordError);

        public static KindlePublicationDownloadError ProtocolError(ProtocolException exception) => new(KindlePublicationDownloadErrorCode.ProtocolError, exception);

        public static KindlePublicationDownloadError GeneralError(Exception exception) => new(KindlePublicationDownloadErrorCode.GeneralError, exception);

        /// <summary>
        /// The order of checks settles overlaps: a protocol exception carrying the wrong-password
        /// code becomes WrongPassword, not ProtocolError, because that test runs first. Likewise, a
        /// maintenance exception is classified before the general and protocol checks see it.
        /// </summary>
        public static KindlePublicationDownloadError SyncError(KindleSynchronizationError error)
        {
            if (error.IsWrongPasswordError)
            {
                return WrongPassword;
            }

            if (error.IsMaintenanceError)
            {
                // Uses the exception's Message when an exception is present, otherwise the
                // localized default maintenance text.
                return MaintenanceError(error.Exception.Map(e => e.Message).ValueOr(StringResources.DefaultMaintenanceOnServerErrorMessage));
            }

            if (error.IsGeneralError)
            {
                // ValueOrFailure throws if the option is empty, so this branch depends on a
                // general sync error carrying an exception; the protocol branch below depends on
                // the same for its protocol exception.
                return GeneralError(error.Exception.ValueOrFailure());
            }

            if (error.IsProtocolError)
            {
                return ProtocolError(error.ProtocolException.ValueOrFailure());
            }

            if (error.IsNoNetworkError)
            {
                return NoNetworkError;
            }

            if (error.IsAlreadyInProgressError)
            {
                return SyncInProgressError;
            }

            // Reached when no predicate matched; the sync error's ToString text, its code and
            // request id, becomes the message of a new exception so that detail travels with the
            // error.
            return GeneralError(new Exception(error.ToString()));
        }

        private Option<string> _errorMessage = Option.None<string>();

        private KindlePublicationDownloadError(KindlePublicationDownloadErrorCode code)
        {
            ErrorCode = code;
        }

        private KindlePublicationDownloadError(KindlePublicationDownloadErrorCode code, Exception exception) : base(exception)
        {
            ErrorCode = code;
        }

        private KindlePublicationDownloadError(KindlePublicationDownloadErrorCode code, string errorMessage)
        {
            ErrorCode = code;
            // SomeNotNull turns a null message into an empty option instead of Some(null).
            _errorMessage = errorMessage.SomeNotNull();
        }

        public KindlePublicationDownloadErrorCode ErrorCode { get; }

        /// <summary>
        /// False when no protocol exception is attached.
        /// </summary>
        public bool IsContentPreparingError => ProtocolException.Map(x => x.IsContentPreparingError()).ValueOr(false);

        #region Object

        private bool Equals(KindlePublicationDownloadError other)
        {
            return ErrorCode == other.ErrorCode;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((KindlePublicationDownloadError)obj);
        }

        public override int GetHashCode()
        {
            return (int)ErrorCode;
        }

        /// <summary>
        /// Static object.Equals checks references and nulls first, so two nulls compare equal and a
        /// null against an instance is false without calling the instance method.
        /// </summary>
        public static bool operator ==(KindlePublicationDownloadError x, KindlePublicationDownloadError y)
        {
            return Equals(x, y);
        }

        public static bool operator !=(KindlePublicationDownloadError x, KindlePublicationDownloadError y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            return $"{base.ToString()}, {nameof(ErrorCode)}: {ErrorCode}";
        }

        #endregion
    }
}
