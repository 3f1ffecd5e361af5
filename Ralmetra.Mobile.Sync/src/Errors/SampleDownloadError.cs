/*
 * Describes why downloading a sample failed as one DownloadErrorCode, with an exception for
 * general errors and an optional message property. The code-only properties create a new instance
 * on every read. Equality and hashing use only the code, so the exception and message never affect
 * comparisons.
 */
using System;
using Optional;

namespace Ralmetra.Mobile.Sync.Errors
{
    public class SampleDownloadError : ApplicationError
    {
        public enum DownloadErrorCode
        {
            MissingSample,
            NoNetwork,
            GeneralError,
            AlreadyDownloaded,
        }

        /// <summary>
        /// New instance each time; compare with == rather than by reference.
        /// </summary>
        public static SampleDownloadError NoNetworkError => new SampleDownloadError(DownloadErrorCode.NoNetwork);

        public static SampleDownloadError AlreadyDownloadedError =>
            new SampleDownloadError(DownloadErrorCode.AlreadyDownloaded);

        public static SampleDownloadError MissingSampleError =>
            new SampleDownloadError(DownloadErrorCode.MissingSample);

        public static SampleDownloadError GeneralError(Exception exception)
        {
            return new SampleDownloadError(DownloadErrorCode.GeneralError, exception);
        }

        public DownloadErrorCode ErrorCode { get; }

        /// <summary>
        /// None unless the string constructor runs, which also maps a null message to None through
        /// SomeNotNull.
        /// </summary>
        public Option<string> ErrorMessage { get; } = Option.None<string>();

        /// <summary>
        /// Only this constructor passes an exception to the base.
        /// </summary>
        private SampleDownloadError(DownloadErrorCode code, Exception exception) : base(exception)
        {
            this.ErrorCode = code;
        }

        private SampleDownloadError(DownloadErrorCode code)
        {
            this.ErrorCode = code;
        }

        private SampleDownloadError(DownloadErrorCode code, string errorMessage)
        {
            this.ErrorCode = code;
            this.ErrorMessage = errorMessage.SomeNotNull();
        }

        protected bool Equals(SampleDownloadError other)
        {
            // Ignores the exception and message.
            return this.ErrorCode == other.ErrorCode;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Exact runtime type required, so subclass instances never match.
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((SampleDownloadError) obj);
        }

        public override int GetHashCode()
        {
            // Code ordinal, e.g. AlreadyDownloaded hashes to 3.
            return (int) this.ErrorCode;
        }

        public static bool operator ==(SampleDownloadError x, SampleDownloadError y)
        {
            // Null-safe via object.Equals.
            return Equals(x, y);
        }

        public static bool operator !=(SampleDownloadError x, SampleDownloadError y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            return $"{base.ToString()}, {nameof(this.ErrorCode)}: {this.ErrorCode}";
        }
    }
}
