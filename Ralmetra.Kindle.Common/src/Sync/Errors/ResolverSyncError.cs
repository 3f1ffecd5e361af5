using System;

namespace Ralmetra.Kindle.Common.Sync.Errors
{
    /// <summary>Why a resolver sync ended without new data; only GeneralError carries an exception.</summary>
    public sealed class ResolverSyncError
    {
        private ResolverSyncError(ResolverSyncErrorCode errorCode, Exception exception = null)
        {
            ErrorCode = errorCode;
            Exception = exception;
        }

        public ResolverSyncErrorCode ErrorCode { get; }

        public Exception Exception { get; }

        public static ResolverSyncError AlreadyInProgress => new ResolverSyncError(ResolverSyncErrorCode.AlreadyInProgress);

        public static ResolverSyncError ExistingDataUnexpired => new ResolverSyncError(ResolverSyncErrorCode.ExistingDataUnexpired);

        public static ResolverSyncError PendingDataUnexpired => new ResolverSyncError(ResolverSyncErrorCode.PendingDataUnexpired);

        public static ResolverSyncError ResolverEmptyResponse => new ResolverSyncError(ResolverSyncErrorCode.ResolverEmptyResponse);

        public static ResolverSyncError GeneralError(Exception exception) => new ResolverSyncError(ResolverSyncErrorCode.GeneralError, exception);

        public override string ToString() => $"{nameof(ResolverSyncError)}: {ErrorCode} {Exception?.Message}";
    }
}
