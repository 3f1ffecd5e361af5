/*
 * Sends updater packets as HTTP requests over a raw TCP connection and reads the reply back as an
 * HTTP response carrying a protocol packet. Each send opens a fresh TCP client, stores it and its
 * reader in the inherited fields, writes the request, then flushes. ReadResponse then parses from
 * the reader it is given. The error flag on Obsolete turns any use of the class into a compile
 * error.
 */
using System.IO;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Comm.Packets;

namespace Ralmetra.Core.Comm.Client.Http
{
    [System.Obsolete("not supported any more", true)]
    public class UpdaterWrapper : UpdaterConnection
    {
        public const int DEFAULT_PORT = 80;
        private string url;

        public static string UPDATER_URL_REL = "/updater.aspx", UPDATER_URL_DEV = "/syncserver/updater.aspx";
        /// <summary>
        /// Static and mutable, so changing it affects only UpdaterWrapper objects built later with
        /// the one- or two-argument constructor. By default it holds the release path.
        /// </summary>
        public static string UPDATER_URL = UPDATER_URL_REL;

        /// <summary>
        /// The constructors chain: host alone gives port 80, and host with port gives the current
        /// UPDATER_URL.
        /// </summary>
        public UpdaterWrapper(string host) : this(host,DEFAULT_PORT) { }
        public UpdaterWrapper(string host, int port) : this(host, port, UPDATER_URL) { }
        public UpdaterWrapper(string host, int port, string url)
        {
            server = host;
            this.port = port;

            this.url = url;
        }

        public override void Disconnect()
        {
            // Disconnect does nothing if no send has created a client yet or if it is already
            // closed.
            if (client == null || !IsConnected)
                return;
            client.Close();
        }

        protected override void SendError(BinaryWriter writer, short errMsg, int protoVer)
        {
            base.SendError(writer, errMsg, protoVer);
        }

        protected override void SendPacket(Packet p, BinaryWriter writer)
        {
            if (p==null)
                throw new ProtocolException("Only requests can be sent via UpdaterWrapper");

            // A new TCP client replaces the stored one on every send. The reader is rebuilt from
            // it so that the next ReadResponse reads this request's reply.
            client = ConnectTcpClient(Server,Port,true);
            reader = new BinaryReader(client.GetStream());

            var http = new HttpRequest(url,Server,p);
            http.Send(client.GetStream());

            client.GetStream().Flush();
        }

        protected override Packet ReadResponse(BinaryReader reader)
        {
            // Reads the HTTP response directly from the underlying stream and returns only the
            // embedded protocol packet.
            return new HttpResponse(reader.BaseStream).RalmetraResponse;
        }
    }
}
