/*
 * Represents a failed logout as one LogoutErrorCode, with the causing exception attached for
 * protocol and general failures. The code-only properties build a new instance on every read, so
 * callers compare with == or Equals, which check only the code.
 */
using System;
using Ralmetra.Core.Comm.Exceptions;

namespace Ralmetra.Mobile.Sync.Errors
{
    public class LogoutError : ApplicationError
    {
        public enum LogoutErrorCode
        {
            AlreadyInProgress,
            UserNotSignedIn,
            ProtocolError,
            GeneralError
        }

        /// <summary>
        /// Expression-bodied, so each access allocates a new error; compare by code, not by
        /// reference.
        /// </summary>
        public static LogoutError AlreadyInProgress => new LogoutError(LogoutErrorCode.AlreadyInProgress);

        public static LogoutError UserNotSignedIn => new LogoutError(LogoutErrorCode.UserNotSignedIn);

        public static LogoutError ProtocolError(ProtocolException exception)
        {
            return new LogoutError(LogoutErrorCode.ProtocolError, exception);
        }

        public static LogoutError GeneralError(Exception exception)
        {
            return new LogoutError(LogoutErrorCode.GeneralError, exception);
        }

        public LogoutErrorCode ErrorCode { get; }

        /// <summary>
        /// The exception goes to the ApplicationError base; the code-only constructor passes none.
        /// </summary>
        private LogoutError(LogoutErrorCode code, Exception exception) : base(exception)
        {
            this.ErrorCode = code;
        }

        private LogoutError(LogoutErrorCode code)
        {
            this.ErrorCode = code;
        }

        protected bool Equals(LogoutError other)
        {
            return this.ErrorCode == other.ErrorCode;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Exact type match required, so a subclass instance never compares equal to a
            // LogoutError.
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((LogoutError) obj);
        }

        public override int GetHashCode()
        {
            // Returns the code's ordinal, e.g. UserNotSignedIn yields 1, matching the code-only
            // equality.
            return (int) this.ErrorCode;
        }

        public static bool operator ==(LogoutError x, LogoutError y)
        {
            // Static object.Equals handles null on either side before calling the overridden
            // Equals.
            return Equals(x, y);
        }

        public static bool operator !=(LogoutError x, LogoutError y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            return $"{base.ToString()}, {nameof(this.ErrorCode)}: {this.ErrorCode}";
        }
    }
}
