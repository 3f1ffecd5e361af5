/*
 * Represents a logout failure as one of two codes, created only through the static factories
 * because both constructors are private. The GeneralError factory also hands the causing exception
 * to the base class. Equality, hashing and the == operators look at the code alone.
 */
using System;

namespace Ralmetra.Kindle.Sync.Errors
{
    public class KindleLogoutError : KindleApplicationError
    {
        /// <summary>
        /// Each access builds a new instance, so compare with == or Equals rather than by
        /// reference.
        /// </summary>
        public static KindleLogoutError AlreadyInProgress => new(KindleLogoutErrorCode.AlreadyInProgress);

        public static KindleLogoutError GeneralError(Exception exception) => new(KindleLogoutErrorCode.GeneralError, exception);

        private KindleLogoutError(KindleLogoutErrorCode code, Exception exception) : base(exception)
        {
            ErrorCode = code;
        }

        private KindleLogoutError(KindleLogoutErrorCode code)
        {
            ErrorCode = code;
        }

        public KindleLogoutErrorCode ErrorCode { get; }

        #region Object
        /// <summary>
        /// Ignores any wrapped exception: two GeneralError values with different exceptions are
        /// equal.
        /// </summary>
        private bool Equals(KindleLogoutError other)
        {
            return ErrorCode == other.ErrorCode;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((KindleLogoutError)obj);
        }

        public override int GetHashCode()
        {
            return (int)ErrorCode;
        }

        public static bool operator ==(KindleLogoutError x, KindleLogoutError y)
        {
            return Equals(x, y);
        }

        public static bool operator !=(KindleLogoutError x, KindleLogoutError y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            return $"{base.ToString()}, {nameof(ErrorCode)}: {ErrorCode}";
        }
        #endregion
    }

    public enum KindleLogoutErrorCode
    {
        AlreadyInProgress,
        GeneralError
    }
}
