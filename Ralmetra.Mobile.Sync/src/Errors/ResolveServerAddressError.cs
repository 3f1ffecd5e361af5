/*
 * Represents a failure to resolve the server address: either no network, or a general error
 * carrying its exception. Equality and hashing rely only on the code.
 */
namespace Ralmetra.Mobile.Sync.Errors
{
    public class ResolveServerAddressError : ApplicationError
    {
        public enum ResolveServerErrorCode
        {
            NoNetwork,
            GeneralError
        }

        /// <summary>
        /// Created once at type initialization and shared by every caller.
        /// </summary>
        public static ResolveServerAddressError NoNetworkError { get; } = new ResolveServerAddressError(ResolveServerErrorCode.NoNetwork);

        /// <summary>
        /// Fully qualified because the file imports no namespaces.
        /// </summary>
        public static ResolveServerAddressError GeneralError(System.Exception exception)
        {
            return new ResolveServerAddressError(ResolveServerErrorCode.GeneralError, exception);
        }

        public ResolveServerErrorCode ErrorCode { get; }

        /// <summary>
        /// Only this constructor passes an exception to the base.
        /// </summary>
        private ResolveServerAddressError(ResolveServerErrorCode code, System.Exception exception) : base(exception)
        {
            this.ErrorCode = code;
        }

        private ResolveServerAddressError(ResolveServerErrorCode code)
        {
            this.ErrorCode = code;
        }

        protected bool Equals(ResolveServerAddressError other)
        {
            return this.ErrorCode == other.ErrorCode;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Exact runtime type required, so derived instances never compare equal.
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((ResolveServerAddressError)obj);
        }

        public override int GetHashCode()
        {
            // NoNetwork hashes to 0 and GeneralError to 1.
            return (int)this.ErrorCode;
        }

        public static bool operator ==(ResolveServerAddressError x, ResolveServerAddressError y)
        {
            // Null-safe via object.Equals.
            return Equals(x, y);
        }

        public static bool operator !=(ResolveServerAddressError x, ResolveServerAddressError y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            return $"{base.ToString()}, {nameof(this.ErrorCode)}: {this.ErrorCode}";
        }
    }
}
