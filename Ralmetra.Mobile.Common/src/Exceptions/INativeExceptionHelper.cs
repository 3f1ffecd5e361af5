using System;

namespace Ralmetra.Mobile.Common.Exceptions
{
    /// <summary>
    /// Platform knowledge of exceptions: the platform's own network errors and TLS handshake
    /// failures (what ExceptionExtensions asks of it).
    /// </summary>
    public interface INativeExceptionHelper
    {
        bool IsNativeNetworkError(Exception exception);

        bool HasSslHandshakeInnerException(Exception exception);
    }
}
