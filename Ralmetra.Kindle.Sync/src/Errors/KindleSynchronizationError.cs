/*
 * Reports a synchronization failure tied to the Guid of the request that produced it. Static
 * factories pick one of four codes and, for protocol and general failures, pass the exception to
 * the base class. The Is… properties classify the error, for example in the download error's
 * SyncError mapping: two read the code, while license-expired, maintenance and wrong-password
 * inspect the attached exception. Unlike the sibling errors, equality and hashing include
 * RequestId.
 */
using System;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Kindle.Domain.Extensions;
using Optional;

namespace Ralmetra.Kindle.Sync.Errors
{
    public class KindleSynchronizationError : KindleApplicationError
    {
        public static KindleSynchronizationError AlreadyInProgress(Guid requestId) => new(KindleSynchronizationErrorCode.AlreadyInProgress, requestId);

        public static KindleSynchronizationError GeneralError(Exception exception, Guid requestId) => new(KindleSynchronizationErrorCode.GeneralError, exception, requestId);

        public static KindleSynchronizationError NoNetwork(Guid requestId) => new(KindleSynchronizationErrorCode.NoNetwork, requestId);

        public static KindleSynchronizationError ProtocolError(ProtocolException exception, Guid requestId) => new(KindleSynchronizationErrorCode.ProtocolError, exception, requestId);

        private KindleSynchronizationError(KindleSynchronizationErrorCode code, Exception exception, Guid requestId) : base(exception)
        {
            ErrorCode = code;
            RequestId = requestId;
        }

        private KindleSynchronizationError(KindleSynchronizationErrorCode code, Guid requestId)
        {
            ErrorCode = code;
            RequestId = requestId;
        }

        public KindleSynchronizationErrorCode ErrorCode { get; }

        public Guid RequestId { get; }

        public bool IsAlreadyInProgressError => ErrorCode is KindleSynchronizationErrorCode.AlreadyInProgress;

        /// <summary>
        /// Compares the protocol exception's error code with the subscription-expired value; false
        /// when no protocol exception is attached.
        /// </summary>
        public bool IsLicenseExpiredError => ProtocolException.Map(e => e.Error == Core.Comm.Enums.Errors.ERR_SUBSCRIPTION_EXPIRED).ValueOr(false);

        /// <summary>
        /// Tests any attached exception, not only a protocol one, through the IsMaintenanceError
        /// extension.
        /// </summary>
        public bool IsMaintenanceError => Exception.Map(e => e.IsMaintenanceError()).ValueOr(false);

        public bool IsNoNetworkError => ErrorCode is KindleSynchronizationErrorCode.NoNetwork;

        public bool IsWrongPasswordError => ProtocolException.Map(e => e.Error == Core.Comm.Enums.Errors.ERR_WRONG_PASS).ValueOr(false);

        #region Object
        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Uses a type pattern rather than an exact type check, so an instance of a derived
            // type can equal this one.
            return obj is KindleSynchronizationError e && Equals(e);
        }

        private bool Equals(KindleSynchronizationError other)
        {
            // The same code from two different requests compares unequal, e.g. NoNetwork for
            // request A versus NoNetwork for request B.
            return ErrorCode == other.ErrorCode && RequestId.Equals(other.RequestId);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine((int)ErrorCode, RequestId);
        }

        public static bool operator ==(KindleSynchronizationError x, KindleSynchronizationError y)
        {
            return Equals(x, y);
        }

        public static bool operator !=(KindleSynchronizationError x, KindleSynchronizationError y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            // Omits base.ToString, unlike the sibling errors; the download error's SyncError uses
            // this text as a fallback exception message.
            return $"{nameof(ErrorCode)}: {ErrorCode}, {nameof(RequestId)}: {RequestId}";
        }
        #endregion
    }

    public enum KindleSynchronizationErrorCode
    {
        AlreadyInProgress,
        NoNetwork,
        ProtocolError,
        GeneralError
    }
}
