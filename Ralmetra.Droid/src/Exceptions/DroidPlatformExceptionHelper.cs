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

        /// <summary>
        /// True when the error or one of its inner errors is a failed TLS handshake (the HTTP
        /// handler's authentication error).
        /// </summary>
        public bool HasSslHandshakeInnerException(Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is System.Security.Authentication.AuthenticationException)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
