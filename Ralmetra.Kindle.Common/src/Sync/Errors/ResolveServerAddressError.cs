using System;

namespace Ralmetra.Kindle.Common.Sync.Errors
{
    /// <summary>Why the resolver gave no server address for a country.</summary>
    public sealed class ResolveServerAddressError
    {
        private ResolveServerAddressError(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public static ResolveServerAddressError GeneralError(Exception exception) => new ResolveServerAddressError(exception);

        public override string ToString() => $"{nameof(ResolveServerAddressError)}: {Exception?.Message}";
    }
}
