using System;
using Ralmetra.Mobile.Common.Exceptions;
using Java.Net;

namespace Ralmetra.Droid.Exceptions
{
    public class DroidPlatformExceptionHelper : INativeExceptionHelper
    {
        public bool IsNativeNetworkError(Exception exception)
        {
            // A null error throws.
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            // SocketException resolves to Java.Net's type here, so only Java-side socket errors
            // match.
            return exception is SocketException;
        }
    }
}
