using System;

namespace Ralmetra.Kindle.Sync.Errors
{
    /// <summary>
    /// Why a transfer request (by its id) failed.
    /// </summary>
    public class KindleTransferError : KindleApplicationError
    {
        public static KindleTransferError AlreadyInProgress(Guid requestId) => new(KindleTransferErrorCode.AlreadyInProgress, requestId);
        public static KindleTransferError GeneralError(Exception exception, Guid requestId) => new(KindleTransferErrorCode.GeneralError, exception, requestId);
        public static KindleTransferError NoNetwork(Guid requestId) => new(KindleTransferErrorCode.NoNetwork, requestId);

        private KindleTransferError(KindleTransferErrorCode code, Exception exception, Guid requestId) : base(exception)
        {
            ErrorCode = code;
            RequestId = requestId;
        }

        private KindleTransferError(KindleTransferErrorCode code, Guid requestId)
        {
            ErrorCode = code;
            RequestId = requestId;
        }

        public KindleTransferErrorCode ErrorCode { get; }

        public Guid RequestId { get; }

        public override bool Equals(object obj) => obj is KindleTransferError e && ErrorCode == e.ErrorCode && RequestId.Equals(e.RequestId);

        public override int GetHashCode() => HashCode.Combine((int)ErrorCode, RequestId);

        public override string ToString() => $"{nameof(ErrorCode)}: {ErrorCode}, {nameof(RequestId)}: {RequestId}";
    }
}
