using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Ralmetra.Core.Comm.Packets.Basic
{
    /// <summary>
    /// The answer to an HttpRequest: its headers and the packet in its body. The body is read
    /// (whole, into memory) only when the packet is asked for, so an answer that is no packet
    /// can still be read as text.
    /// </summary>
    public class HttpResponse
    {
        public const string REQUEST_ID_HEADER = "Request-Id";

        private readonly Stream body;
        private Packet packet;

        public Dictionary<string, string> Headers { get; private set; }

        public HttpResponse(HttpWebResponse response)
            : this(ReadHeaders(response), response.GetResponseStream())
        {
        }

        public HttpResponse(Dictionary<string, string> headers, BinaryReader reader)
            : this(headers, reader.BaseStream)
        {
        }

        private HttpResponse(Dictionary<string, string> headers, Stream body)
        {
            Headers = headers;
            this.body = body;
        }

        public Packet RalmetraResponse
        {
            get
            {
                if (packet == null)
                {
                    var buffer = new MemoryStream();
                    body.CopyTo(buffer);
                    buffer.Position = 0;
                    packet = ResponseFactory.ReadResponse(new BinaryReader(buffer));
                    string requestId;
                    if (Headers.TryGetValue(REQUEST_ID_HEADER, out requestId))
                    {
                        packet.RequestId = requestId;
                    }
                }
                return packet;
            }
        }

        /// <summary>
        /// Gives the packet the request id the server put in the headers.
        /// </summary>
        public static void FillFromHeaders(Packet packet, WebResponse response)
        {
            var requestId = response.Headers[REQUEST_ID_HEADER];
            if (requestId != null)
            {
                packet.RequestId = requestId;
            }
        }

        private static Dictionary<string, string> ReadHeaders(WebResponse response)
        {
            var headers = new Dictionary<string, string>();
            foreach (var key in response.Headers.AllKeys)
            {
                headers[key] = response.Headers[key];
            }
            return headers;
        }
    }
}
