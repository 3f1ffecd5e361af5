/*
 * Describes why an audio download failed as one DownloadErrorCode, optionally carrying the
 * exception passed to the ApplicationError base or a text message. Code-only errors are shared
 * instances held in static properties, while protocol and general errors are built fresh around
 * their exception. Equality, hashing and the operators look only at the code, so any two errors
 * with the same code match whatever exception or message they carry.
 */
using System;
using Ralmetra.Core.Comm.Exceptions;
using Optional;

namespace Ralmetra.Mobile.Sync.Errors
{
    public class AudioDownloadError : ApplicationError
    {
        public enum DownloadErrorCode
        {
            MissingAudio,
            NoNetwork,
            ProtocolError,
            GeneralError,
            AlreadyDownloaded,
            LicenseExpired
        }
        public static AudioDownloadError ProtocolError(ProtocolException exception)
        {
            return new AudioDownloadError(DownloadErrorCode.ProtocolError, exception);
        }

        public static AudioDownloadError GeneralError(Exception exception)
        {
            return new AudioDownloadError(DownloadErrorCode.GeneralError, exception);
        }

        public DownloadErrorCode ErrorCode { get; }

        /// <summary>
        /// Stays None unless the string constructor runs; SomeNotNull also turns a null message
        /// into None.
        /// </summary>
        public Option<string> ErrorMessage { get; } = Option.None<string>();

        /// <summary>
        /// Only this constructor hands an exception to the base; the other two pass none.
        /// </summary>
        private AudioDownloadError(DownloadErrorCode code, Exception exception) : base(exception)
        {
            this.ErrorCode = code;
        }

        private AudioDownloadError(DownloadErrorCode code)
        {
            this.ErrorCode = code;
        }

        private AudioDownloadError(DownloadErrorCode code, string errorMessage)
        {
            this.ErrorCode = code;
            this.ErrorMessage = errorMessage.SomeNotNull();
        }

        /// <summary>
        /// Initialized once, so every read returns the same instance; == still compares codes
        /// rather than references.
        /// </summary>
        public static AudioDownloadError AlreadyDownloadedError { get; } =
            new AudioDownloadError(DownloadErrorCode.AlreadyDownloaded);

        public static AudioDownloadError NoNetworkError { get; } = new AudioDownloadError(DownloadErrorCode.NoNetwork);

        public static AudioDownloadError MissingAudioDownloadError { get; } = new AudioDownloadError(DownloadErrorCode.MissingAudio);

        public static AudioDownloadError LicenseExpired { get; } = new AudioDownloadError(DownloadErrorCode.LicenseExpired);

        protected bool Equals(AudioDownloadError other)
        {
            return this.ErrorCode == other.ErrorCode;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact same runtime type, so an instance of a derived class never equals
            // one of this class.
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((AudioDownloadError) obj);
        }

        public override int GetHashCode()
        {
            // The enum's underlying value, e.g. GeneralError gives 3, consistent with Equals
            // comparing only the code.
            return (int) this.ErrorCode;
        }

        public static bool operator ==(AudioDownloadError x, AudioDownloadError y)
        {
            // object.Equals returns true when both are null, false when only one is, and otherwise
            // calls the override above.
            return Equals(x, y);
        }

        public static bool operator !=(AudioDownloadError x, AudioDownloadError y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            return $"{base.ToString()}, {nameof(this.ErrorCode)}: {this.ErrorCode}";
        }
    }
}
