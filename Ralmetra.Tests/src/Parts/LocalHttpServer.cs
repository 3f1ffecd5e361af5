using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;

namespace Ralmetra.Tests.Parts
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 at a free port that answers every request with the status and
    /// body the test gives, and keeps what it was asked.
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        internal sealed record Request(string Method, string Path, NameValueCollection Query, NameValueCollection Headers, string Body);

        private readonly HttpListener listener = new HttpListener();
        private readonly Func<Request, (int Status, string Body)> answer;

        public List<Request> Requests { get; } = new List<Request>();
        public string BaseUrl { get; }

        public LocalHttpServer(Func<Request, (int Status, string Body)> answer)
        {
            this.answer = answer;
            BaseUrl = $"http://127.0.0.1:{FreePort()}/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(ServeAsync);
        }

        /// <summary>
        /// A loopback port that nothing listens on at the moment of the call, with the book service
        /// stand-in's secure port (SecurePortOffset above it) free too; both below the range the
        /// system gives outgoing connections, which could hold the second one.
        /// </summary>
        public static int FreePort()
        {
            while (true)
            {
                int port = Random.Shared.Next(10000, 32000 - StubServer.BookServer.SecurePortOffset);
                if (IsFree(port) && IsFree(port + StubServer.BookServer.SecurePortOffset))
                    return port;
            }
        }

        private static bool IsFree(int port)
        {
            try
            {
                var probe = new TcpListener(IPAddress.Loopback, port);
                probe.Start();
                probe.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }

                using var reader = new StreamReader(context.Request.InputStream);
                var request = new Request(context.Request.HttpMethod, context.Request.Url.AbsolutePath,
                    context.Request.QueryString, context.Request.Headers, await reader.ReadToEndAsync());
                lock (Requests) Requests.Add(request);

                var (status, body) = answer(request);
                var bytes = System.Text.Encoding.UTF8.GetBytes(body ?? "");
                context.Response.StatusCode = status;
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
