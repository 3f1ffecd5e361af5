/*
 * Represents why a sign-in attempt failed as one SingInErrorCode, attaching an exception for
 * protocol and general failures only. Code-only errors come from expression-bodied properties that
 * allocate a new instance per read. Equality, hashing and the operators depend only on the code,
 * so two GeneralError values with different exceptions compare equal.
 */
using Ralmetra.Core.Comm.Exceptions;
using System;

namespace Ralmetra.Mobile.Sync.Errors
{
    public class SingInError : ApplicationError
    {
        public enum SingInErrorCode
        {
            AlreadyInProgress,
            AlreadySignedIn,
            ResolverEmptyResponse,
            NoNetworkAvailable,
            ProtocolError,
            GeneralError,
            IncorrectCountryConfig
        }

        public static SingInError AlreadyInProgress
            => new SingInError(SingInErrorCode.AlreadyInProgress);

        public static SingInError AlreadySignedIn
            => new SingInError(SingInErrorCode.AlreadySignedIn);

        public static SingInError ResolverEmptyResponse
            => new SingInError(SingInErrorCode.ResolverEmptyResponse);

        /// <summary>
        /// The property name differs from the code: it produces NoNetworkAvailable.
        /// </summary>
        public static SingInError NoNetwork
            => new SingInError(SingInErrorCode.NoNetworkAvailable);

        public static SingInError IncorrectCountryConfig
            => new SingInError(SingInErrorCode.IncorrectCountryConfig);

        public static SingInError ProtocolError(ProtocolException exception)
        {
            return new SingInError(SingInErrorCode.ProtocolError, exception);
        }

        public static SingInError GeneralError(Exception exception)
        {
            return new SingInError(SingInErrorCode.GeneralError, exception);
        }

        public SingInErrorCode ErrorCode { get; }

        /// <summary>
        /// Only this constructor hands an exception to the base.
        /// </summary>
        private SingInError(SingInErrorCode code, Exception exception) : base(exception)
        {
            this.ErrorCode = code;
        }

        private SingInError(SingInErrorCode code)
        {
            this.ErrorCode = code;
        }

        protected bool Equals(SingInError other)
        {
            return this.ErrorCode == other.ErrorCode;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Exact runtime type required, so subclass instances never compare equal.
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((SingInError) obj);
        }

        public override int GetHashCode()
        {
            // Code ordinal, e.g. IncorrectCountryConfig hashes to 6.
            return (int) this.ErrorCode;
        }

        public static bool operator ==(SingInError x, SingInError y)
        {
            // Null-safe via object.Equals: both null is true, one null is false.
            return Equals(x, y);
        }

        public static bool operator !=(SingInError x, SingInError y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            // Appends the code to the base text, e.g. ending in ", ErrorCode: AlreadySignedIn".
            return $"{base.ToString()}, {nameof(this.ErrorCode)}: {this.ErrorCode}";
        }
    }
}
