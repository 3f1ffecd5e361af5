/*
 * Sends catalogue REST requests over HttpWebRequest, in a blocking path (GetResponse) and an async
 * path (GetResponseAsync). Both paths build the request in CreateHttpRequest, write a body for
 * non-GET methods, and buffer the whole reply into memory before ResponseFactory parses it. Both
 * then copy HTTP headers onto the packet and turn error packets into ProtocolException. Each call
 * ends with Disconnect, so the inherited TCP client is never kept between calls. Only the blocking
 * path treats status 555 as a maintenance reply.
 */
#pragma warning disable
using Ralmetra.Core.Comm.Drm;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Events;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Basic;
using System;
using System.IO;
using System.Net;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using System.Threading.Tasks;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;

namespace Ralmetra.Core.Comm.Client.Http
{
    [Obsolete("use CatalogueConnectionNew instead")]
    public abstract class CatalogueConnection : Ralmetra.Core.Comm.Client.Connection, ICatalogueConnection
    {
        public static bool AutoServerName = false;
        /// <summary>
        /// This setting is static, so it applies to every instance. HTTPS is used only when both it
        /// and the call's secure argument are true.
        /// </summary>
        public static bool UseSsl = true;
        private const string CERTIFICATE_SERVER_NAME = "sync.readingservice.example";
        public const int DEFAULT_CATALOGUE_TIMEOUT = 30000; // 30 seconds
        /// <summary>
        /// It is set once in the constructor. The send and SendNew overloads that take no timeout
        /// use it.
        /// </summary>
        public int ConnectionTimeout { get; private set; }

        private const int MaintenanceStatusCode = 555;

        public abstract T SendNew<T>(AbstractHttpRestRequest req) where T : ACatalogueNewResponse;

        public abstract T SendNew<T>(AbstractHttpRestRequest req, bool secure) where T : ACatalogueNewResponse;

        public abstract T SendNew<T>(AbstractHttpRestRequest req, bool secure, int timeout) where T : ACatalogueNewResponse;

        public CatalogueConnection(string host, int port)
            : this(host, port, DEFAULT_CATALOGUE_TIMEOUT)
        {
        }

        public CatalogueConnection(string host, int port, int timeout)
        {
            // Anything from the first '/' onward is dropped, so "host/api" becomes "host". The
            // check is p > 0, so a host starting with '/' is kept unchanged.
            int p = host.IndexOf('/');
            if (p > 0)
            {
                host = host.Substring(0, p);
            }
            this.server = host;
            this.port = port;
            ConnectionTimeout = timeout;
        }

        /// <summary>
        /// The default timeout here is 60000, not ConnectionTimeout. If the parsed packet is of
        /// another type, the cast to T throws InvalidCastException.
        /// </summary>
        public async Task<T> SendAsync<T>(AbstractHttpRestRequest req, bool secure = true, int timeout = 60000)
            where T : ACatalogueNewResponse
        {
            if (req == null)
            {
                throw new ArgumentNullException("req");
            }
            if (timeout <= 0)
            {
                throw new ArgumentOutOfRangeException("timeout", timeout, "must be positive");
            }
            var obj = await GetResponseAsync(req, secure, timeout);
            return (T)obj;
        }

        /// <summary>
        /// Sends the specified req.
        /// </summary>
        /// <returns>The send.</returns>
        /// <param name="req">Req.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public T send<T>(AbstractCatalogueRequest req) where T : AbstractCatalogueResponse
        {
            // This overload always sends over plain HTTP.
            return send<T>(req, false);
        }

        public T send<T>(AbstractCatalogueRequest req, bool secure) where T : AbstractCatalogueResponse
        {
            return send<T>(req, secure, ConnectionTimeout);
        }

        public T send<T>(AbstractCatalogueRequest req, bool secure, int timeout) where T : AbstractCatalogueResponse
        {
            return (T)GetResponse(req, secure, timeout);
        }

        private void EnsureRequestHostHeader(AbstractHttpRestRequest req)
        {
            // A Host header the caller has already set is kept. Only a missing or empty one is
            // replaced with this connection's server.
            if (!req.Headers.ContainsKey("Host") || String.IsNullOrEmpty(req.Headers["Host"]))
            {
                req.Headers["Host"] = this.Server;
            }
        }

        protected object GetResponse(AbstractHttpRestRequest req, bool secure, int timeout)
        {
            try
            {
                Packet packet = null;

                HttpWebRequest httpReq = CreateHttpRequest(req, secure, timeout);

                // A GET request has no body. For other methods, the body is written and the stream
                // closed before the response is requested.
                if (req.Method != HttpMethod.GET)
                {
                    using (Stream requestStream  = httpReq.GetRequestStream())
                    {
                        req.Send(requestStream);
                        requestStream.Flush();
                    }
                }

                WebResponse webResp;
                try
                {
                    webResp = httpReq.GetResponse();
                }
                catch (WebException we) when ((we.Response as HttpWebResponse)?.StatusCode == (HttpStatusCode)MaintenanceStatusCode)
                {
                    webResp = we.Response;
                }
                using (var resp = webResp)
                {
                    using (Stream ns = resp.GetResponseStream())
                    {
                        // The maintenance check must come before buffering, since the body is text
                        // and is reported as the maintenance error.
                        if (((HttpWebResponse)resp).StatusCode == (HttpStatusCode)MaintenanceStatusCode)
                        {
                            using (var sr = new StreamReader(ns))
                            {
                                packet = ResponseFactory.ReadMaintenanceResponse(sr.ReadToEnd());
                                CheckErrors(req, packet);
                                return packet;
                            }
                        }
                        // Every other status, including a normal reply, is read as a binary
                        // packet.
                        packet = BufferEntireResponse(ns);
                        HttpResponse.FillFromHeaders(packet, resp);
                        CheckErrors(req, packet);
                    }
                 }
                return packet;
            }
            catch (InvalidVersionException e)
            {
                // Only the message is extended, with the request's string form added to it. Other
                // exceptions pass through unchanged.
                throw new InvalidVersionException(e.Message + " at " + req.ToString());
            }
            finally
            {
                // This runs on success and on failure alike, so every call fires the disconnect
                // event and leaves the client null.
                Disconnect();
            }
        }

        /// <summary>
        /// Reads in 4096-byte chunks until Read returns 0, which means the whole body is in memory.
        /// ToArray then gives a fresh stream positioned at 0, so the parser starts at the first
        /// byte rather than at the write position.
        /// </summary>
        private Packet BufferEntireResponse(Stream networkStream)
        {
            //do not touch this beast, or provide better
            MemoryStream memoryStream = new MemoryStream();
            byte[] buffer = new byte[4096];
            for (; ;)
            {
                int bytesRead = networkStream.Read(buffer, 0, buffer.Length);
                if (bytesRead <= 0)
                    break;
                memoryStream.Write(buffer, 0, bytesRead);
            }
            using (var ms = new MemoryStream(memoryStream.ToArray()))
            {
                using (var br = new BinaryReader(ms))
                {
                    return ResponseFactory.ReadResponse(br);
                }
            }
        }

        /// <summary>
        /// Works the same way as BufferEntireResponse, but awaits each read.
        /// </summary>
        private async Task<Packet> BufferEntireResponseAsync(Stream networkStream)
        {
            //do not touch this beast, or provide better
            MemoryStream result = new MemoryStream();
            byte[] buffer = new byte[4096];
            for (; ; )
            {
                int bytesRead = await networkStream.ReadAsync(buffer, 0, buffer.Length);
                if (bytesRead <= 0)
                    break;
                result.Write(buffer, 0, bytesRead);
            }
            using (var ms = new MemoryStream(result.ToArray()))
            {
                using (var br = new BinaryReader(ms))
                {
                    return ResponseFactory.ReadResponse(br);
                }
            }
        }

        private HttpWebRequest CreateHttpRequest(AbstractHttpRestRequest req, bool secure, int timeout)
        {
            EnsureRequestHostHeader(req);

            string hostAndPath = req.HostAndPath;

            hostAndPath = (secure && UseSsl ? "https://" : "http://") + hostAndPath;

            UriBuilder uriBuilder = new UriBuilder(hostAndPath);
            // The connection's port always replaces any port that came from the request's host and
            // path.
            uriBuilder.Port = port;

            HttpWebRequest httpReq = (HttpWebRequest)WebRequest.CreateHttp(uriBuilder.Uri);
            httpReq.Method = req.Method.ToString();
            // The same value bounds both the wait for the response and each read or write on the
            // streams.
            httpReq.Timeout = httpReq.ReadWriteTimeout = timeout;

            // The final URL is stored on the request, so CheckErrors can attach it to a
            // ProtocolException.
            req.Url = uriBuilder.Uri.ToString();

            return httpReq;
        }

        /// <summary>
        /// This follows the same steps as GetResponse, but has no 555 special case.
        /// GetResponseAsync throws a WebException for that status like any other error, and it
        /// propagates.
        /// </summary>
        protected async Task<object> GetResponseAsync(AbstractHttpRestRequest req, bool secure, int timeout)
        {
            try
            {
                Packet packet = null;
                
                HttpWebRequest httpReq = CreateHttpRequest(req, secure, timeout);

                if (req.Method != HttpMethod.GET)
                {
                    using (Stream requestStream = await httpReq.GetRequestStreamAsync())
                    {
                        await req.SendAsync(requestStream);
                    }
                }

                using (var resp = await httpReq.GetResponseAsync())
                {
                    using (Stream ns = resp.GetResponseStream())
                    {
                        packet = await BufferEntireResponseAsync(ns);
                        HttpResponse.FillFromHeaders(packet, resp);
                        CheckErrors(req, packet);
                    }
                }
                return packet;
            }
            catch (InvalidVersionException e)
            {
                throw new InvalidVersionException(e.Message + " at " + req.ToString());
            }
            finally
            {
                Disconnect();
            }
        }

        protected async Task ConnectAsync()
        {
            // A new TCP client is opened only when none exists or the current one has dropped, so
            // repeated calls reuse a live connection.
            if (client == null ||  !client.Connected)
            {
                client = await ConnectTcpClientAsync(server, port, true);
            }
        }

        protected override void Connect()
        {
            if (client == null ||  !client.Connected)
            {
                client = ConnectTcpClient(server, port, true);
            }
        }

        /// <summary>
        /// The disconnect event fires even when there was no open client. The finally block clears
        /// the client even if an event handler throws.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                if (client != null && client.Connected)
                {
                    client.Close();
                }
                fireClientDisconnectedEvent();
            }
            finally
            { 
                client = null;
            }
        }

        /// <summary>
        /// Check if there is Error packet. 
        /// </summary>
        /// <param name="req">request the packet answers</param>
        /// <exception cref="ProtocolException">thrown if the packet is an error</exception>
        public void CheckErrors(AbstractHttpRestRequest req, Packet packet, string reqid = null)
        {
            // Error listeners get the packet before the exception is thrown. The cast requires
            // every packet flagged IsError to be an ErrorResponse.
            if (packet.IsError)
            {
                ResponseEventArgs args = new ResponseEventArgs(this, packet, null);
                fireErrorRecvEvent(args);
                throw new ProtocolException((int)((ErrorResponse)packet).Reason)
                {
                    Url = req.Url,
                    RequestId = reqid ?? packet.RequestId
                };
            }
        }

        public void CheckErrors(AbstractHttpRestRequest req, HttpResponse resp)
        {
            string reqid = null;
            // The header value, when present, overrides the packet's own request id in the
            // ProtocolException.
            if (resp.Headers.ContainsKey("Request-Id"))
            {
                reqid = resp.Headers["Request-Id"];
            }
            CheckErrors(req, resp.RalmetraResponse, reqid);
        }
    }
}
