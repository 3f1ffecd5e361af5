/*
 * Reports why a resolver sync did not run or failed, as a ResolverSyncErrorCode with an exception
 * only for general errors. Each code-only property returns a fresh instance. Equality, hashing and
 * the operators compare only the code, so callers can test a result with == against these
 * properties.
 */
using System;

namespace Ralmetra.Mobile.Sync.Errors
{
    public class ResolverSyncError : ApplicationError
    {
        /// <summary>
        /// Expression-bodied, so each access gives a new object that equals others with the same
        /// code.
        /// </summary>
        public static ResolverSyncError AlreadyInProgress =>
            new ResolverSyncError(ResolverSyncErrorCode.AlreadyInProgress);

        public static ResolverSyncError ExistingDataUnexpired =>
            new ResolverSyncError(ResolverSyncErrorCode.ExistingDataUnexpired);

        public static ResolverSyncError NoNetworkAvailable =>
            new ResolverSyncError(ResolverSyncErrorCode.NoNetworkAvailable);

        public static ResolverSyncError PendingDataUnexpired =>
            new ResolverSyncError(ResolverSyncErrorCode.PendingDataUnexpired);

        public static ResolverSyncError ResolverEmptyResponse =>
            new ResolverSyncError(ResolverSyncErrorCode.ResolverEmptyResponse);

        /// <summary>
        /// The only factory that attaches an exception.
        /// </summary>
        public static ResolverSyncError GeneralError(Exception exception)
        {
            return new ResolverSyncError(ResolverSyncErrorCode.GeneralError, exception);
        }

        private ResolverSyncError(ResolverSyncErrorCode code, Exception exception) : base(exception)
        {
            this.ErrorCode = code;
        }

        private ResolverSyncError(ResolverSyncErrorCode code)
        {
            this.ErrorCode = code;
        }

        public ResolverSyncErrorCode ErrorCode { get; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            // Binds to the private typed overload below, since the cast makes it the better match.
            return Equals((ResolverSyncError) obj);
        }

        /// <summary>
        /// Private, so outside code compares through the object overload or the operators.
        /// </summary>
        private bool Equals(ResolverSyncError other)
        {
            return this.ErrorCode == other.ErrorCode;
        }

        public override int GetHashCode()
        {
            // Code ordinal, matching code-only equality.
            return (int) this.ErrorCode;
        }

        public static bool operator ==(ResolverSyncError x, ResolverSyncError y)
        {
            // object.Equals handles nulls, then defers to the override.
            return Equals(x, y);
        }

        public static bool operator !=(ResolverSyncError x, ResolverSyncError y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            return $"{base.ToString()}, {nameof(this.ErrorCode)}: {this.ErrorCode}";
        }
    }
}
