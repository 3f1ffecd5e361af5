using System;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Mobile.Domain.Extensions;

namespace Ralmetra.Mobile.Sync.Errors
{
    /// <summary>
    /// Why the synchronization request RequestId did not run or failed. Two errors are equal when
    /// code and request match.
    /// </summary>
    public class SynchronizationError : ApplicationError
    {
        public static SynchronizationError AlreadyInProgress(Guid requestId) => new(SynchronizationErrorCode.AlreadyInProgress, null, requestId);

        public static SynchronizationError GeneralError(Exception exception, Guid requestId) => new(SynchronizationErrorCode.GeneralError, exception, requestId);

        public static SynchronizationError NoNetwork(Guid requestId) => new(SynchronizationErrorCode.NoNetwork, null, requestId);

        public static SynchronizationError ProtocolError(ProtocolException exception, Guid requestId) => new(SynchronizationErrorCode.ProtocolError, exception, requestId);

        private SynchronizationError(SynchronizationErrorCode code, Exception exception, Guid requestId) : base(exception)
        {
            ErrorCode = code;
            RequestId = requestId;
        }

        public SynchronizationErrorCode ErrorCode { get; }

        public Guid RequestId { get; }

        public bool IsAlreadyInProgressError => ErrorCode == SynchronizationErrorCode.AlreadyInProgress;

        public bool IsNoNetworkError => ErrorCode == SynchronizationErrorCode.NoNetwork;

        public bool IsLicenseExpiredError => ProtocolException.Map(e => e.Error == Core.Comm.Enums.Errors.ERR_SUBSCRIPTION_EXPIRED).ValueOr(false);

        public bool IsWrongPasswordError => Exception.Map(e => e.IsWrongPasswordError()).ValueOr(false);

        public bool IsMaintenanceError => Exception.Map(e => e.IsMaintenanceError()).ValueOr(false);

        public override bool Equals(object obj) => obj is SynchronizationError other && ErrorCode == other.ErrorCode && RequestId == other.RequestId;

        public override int GetHashCode() => HashCode.Combine(ErrorCode, RequestId);

        public override string ToString() => $"{ErrorCode} {RequestId} {base.ToString()}";
    }
}
