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
    }
}
