namespace Ralmetra.Kindle.Common
{
    using System;
    using System.Net.Http;
    using System.Net.Sockets;

    public static class NetworkExceptionHelper
    {
        /// <summary>
        /// Matches by type only, so subclasses count but wrapped errors such as an
        /// AggregateException or an InnerException are never inspected.
        /// </summary>
        public static bool IsNetworkError(this Exception ex) =>
            (ex is SocketException) || (ex is System.Net.WebException) || (ex is HttpRequestException) || (ex is TimeoutException);

        /// <summary>
        /// A failure that may pass by itself (the network, a timeout or a cancelled request), found
        /// on the exception or any exception inside it; such failures are logged, not reported.
        /// </summary>
        public static bool IsTransient(this Exception ex)
        {
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (e.IsNetworkError() || e is OperationCanceledException)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
