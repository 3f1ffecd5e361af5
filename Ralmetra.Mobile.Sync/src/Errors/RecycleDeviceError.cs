/*
 * Describes why recycling the device failed, using a RecycleDeviceCodeError and, depending on the
 * factory, an exception or the server's RecycleRequestOutcome. Only RecycleError stores the
 * outcome, which IsRecycleError then reports as true. Equality and hashing compare the code alone,
 * so the outcome and exception play no part.
 */
using System;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Mobile.Localization;
using Optional;

namespace Ralmetra.Mobile.Sync.Errors
{
    public class RecycleDeviceError : ApplicationError
    {
        /// <summary>
        /// Builds a new instance on each read.
        /// </summary>
        public static RecycleDeviceError AlreadyInProgress =>
            new RecycleDeviceError(RecycleDeviceCodeError.AlreadyInProgress);

        public static RecycleDeviceError DeviceIsNotActivated =>
            new RecycleDeviceError(RecycleDeviceCodeError.DeviceIsNotActivated);

        /// <summary>
        /// None unless the error was created through RecycleError.
        /// </summary>
        public Option<RecycleRequestOutcome> ServerResult { get; } = Option.None<RecycleRequestOutcome>();

        public static RecycleDeviceError RecycleError(RecycleRequestOutcome outcome)
        {
            return new RecycleDeviceError(RecycleDeviceCodeError.RecycleError, outcome);
        }

        public static RecycleDeviceError ProtocolError(ProtocolException exception)
        {
            return new RecycleDeviceError(RecycleDeviceCodeError.ProtocolError, exception);
        }

        public static RecycleDeviceError GeneralError(Exception exception)
        {
            return new RecycleDeviceError(RecycleDeviceCodeError.GeneralError, exception);
        }

        public RecycleDeviceCodeError ErrorCode { get; }

        private RecycleDeviceError(RecycleDeviceCodeError code, Exception exception) : base(exception)
        {
            this.ErrorCode = code;
        }

        private RecycleDeviceError(RecycleDeviceCodeError code)
        {
            this.ErrorCode = code;
        }

        /// <summary>
        /// Stores the outcome and passes no exception to the base.
        /// </summary>
        private RecycleDeviceError(RecycleDeviceCodeError code, RecycleRequestOutcome outcome)
        {
            this.ServerResult = Option.Some(outcome);
            this.ErrorCode = code;
        }

        /// <summary>
        /// True only for errors from RecycleError, since no other constructor sets ServerResult.
        /// </summary>
        public bool IsRecycleError => this.ServerResult.HasValue;

        protected bool Equals(RecycleDeviceError other)
        {
            // Ignores ServerResult: two RecycleError values with different outcomes are equal.
            return this.ErrorCode == other.ErrorCode;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((RecycleDeviceError) obj);
        }

        public override int GetHashCode()
        {
            // Hash is the code's numeric value, consistent with code-only equality.
            return (int) this.ErrorCode;
        }

        public static bool operator ==(RecycleDeviceError x, RecycleDeviceError y)
        {
            // Null-safe via object.Equals, which only calls the override when both sides are
            // non-null.
            return Equals(x, y);
        }

        public static bool operator !=(RecycleDeviceError x, RecycleDeviceError y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            return $"{base.ToString()}, {nameof(this.ErrorCode)}: {this.ErrorCode}";
        }
    }
}
