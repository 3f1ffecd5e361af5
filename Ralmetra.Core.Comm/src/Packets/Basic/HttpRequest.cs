using System.IO;
using System.Net;

namespace Ralmetra.Core.Comm.Packets.Basic
{
    /// <summary>
    /// A packet sent as the body of an HTTP POST to the core address.
    /// </summary>
    public class HttpRequest
    {
        public const string CONTENT_TYPE = "application/octet-stream";

        public string Url { get; private set; }
        public string Host { get; private set; }
        public Packet Packet { get; private set; }

        public HttpRequest(string url, string host, Packet packet)
        {
            Url = url;
            Host = host;
            Packet = packet;
        }

        public void Send(HttpWebRequest request)
        {
            request.Method = "POST";
            request.ContentType = CONTENT_TYPE;
            using (var body = new MemoryStream())
            {
                var writer = new BinaryWriter(body);
                Packet.ToStream(writer);
                writer.Flush();
                request.ContentLength = body.Length;
                using (var output = request.GetRequestStream())
                {
                    body.Position = 0;
                    body.CopyTo(output);
                }
            }
        }
    }
}
