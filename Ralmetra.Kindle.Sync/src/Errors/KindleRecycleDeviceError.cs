/*
 * Reports why recycling a device failed, through private constructors reached by static factories.
 * Only the RecycleError factory stores the server's RecycleRequestOutcome, in ServerResult. The
 * protocol and general factories pass an exception to the base class, and the rest carry the code
 * alone. IsRecoverableRecycleError reads both the code and that outcome, while equality and
 * hashing compare the code only, so two RecycleError values with different outcomes are equal.
 */
using System;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Optional;

namespace Ralmetra.Kindle.Sync.Errors
{
    public class KindleRecycleDeviceError : KindleApplicationError
    {
        public static KindleRecycleDeviceError AlreadyInProgress => new(KindleRecycleDeviceErrorCode.AlreadyInProgress);

        public static KindleRecycleDeviceError DeviceIsNotActivated => new(KindleRecycleDeviceErrorCode.DeviceIsNotActivated);

        /// <summary>
        /// Example: RecycleError(NoVictimFound) yields ServerResult Some(NoVictimFound) and
        /// IsRecoverableRecycleError true.
        /// </summary>
        public static KindleRecycleDeviceError RecycleError(RecycleRequestOutcome outcome) => new(KindleRecycleDeviceErrorCode.RecycleError, outcome);

        public static KindleRecycleDeviceError ProtocolError(ProtocolException exception) => new(KindleRecycleDeviceErrorCode.ProtocolError, exception);

        public static KindleRecycleDeviceError GeneralError(Exception exception) => new(KindleRecycleDeviceErrorCode.GeneralError, exception);

        /// <summary>
        /// Stays None unless the outcome constructor ran, and only RecycleError uses that
        /// constructor.
        /// </summary>
        public Option<RecycleRequestOutcome> ServerResult { get; } = Option.None<RecycleRequestOutcome>();

        private KindleRecycleDeviceError(KindleRecycleDeviceErrorCode errorCode, Exception exception) : base(exception)
        {
            ErrorCode = errorCode;
        }

        private KindleRecycleDeviceError(KindleRecycleDeviceErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }

        private KindleRecycleDeviceError(KindleRecycleDeviceErrorCode errorCode, RecycleRequestOutcome outcome)
        {
            ServerResult = Option.Some(outcome);
            ErrorCode = errorCode;
        }

        public KindleRecycleDeviceErrorCode ErrorCode { get; }

        /// <summary>
        /// True only for a RecycleError whose outcome is NoVictimFound or DeviceRegisteredWithOtherUser.
        /// Every other code, and a missing outcome, gives false.
        /// </summary>
        public bool IsRecoverableRecycleError
        {
            get
            {
                if (ErrorCode == KindleRecycleDeviceErrorCode.RecycleError)
                {
                    return ServerResult.Map(outcome => outcome is RecycleRequestOutcome.NoVictimFound or RecycleRequestOutcome.DeviceRegisteredWithOtherUser).ValueOr(false);
                }

                return false;
            }
        }

        #region Object
        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type match means an instance of a derived type never equals a base
            // instance, even with the same code.
            if (obj.GetType() != GetType()) return false;
            return Equals((KindleRecycleDeviceError)obj);
        }

        private bool Equals(KindleRecycleDeviceError other)
        {
            return ErrorCode == other.ErrorCode;
        }

        /// <summary>
        /// The hash is the code's integer value, consistent with Equals, which also looks only at
        /// the code.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)ErrorCode;
        }

        public static bool operator ==(KindleRecycleDeviceError x, KindleRecycleDeviceError y)
        {
            return Equals(x, y);
        }

        public static bool operator !=(KindleRecycleDeviceError x, KindleRecycleDeviceError y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Appends the code to the base text; the server outcome is not included.
        /// </summary>
        public override string ToString()
        {
            return $"{base.ToString()}, {nameof(ErrorCode)}: {ErrorCode}";
        }
        #endregion
    }

    public enum KindleRecycleDeviceErrorCode
    {
        AlreadyInProgress,
        DeviceIsNotActivated,
        RecycleError,
        ProtocolError,
        GeneralError
    }
}
