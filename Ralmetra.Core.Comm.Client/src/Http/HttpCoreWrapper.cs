/*
 * Sends each packet as a fresh HTTP POST. SendPacket stores the request in webReq, and
 * ReadResponse must follow it to fetch the reply and parse it through HttpResponse. Connect and
 * Disconnect do nothing, because no connection outlives a single request.
 */
#pragma warning disable
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets;
using System;
using Ralmetra.Core.Comm.Events;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Comm.Packets.Basic;
using Ralmetra.Core.Comm.Packets.Requests;

namespace Ralmetra.Core.Comm.Client.Http
{
    public class HttpCoreWrapper : CoreWrapper
    {
        public HttpCoreWrapper(string host)
            : this(host, DEFAULT_PORT, CoreUrl)
        { }

        public HttpCoreWrapper(string host, int port)
            : this(host, port, CoreUrl)
        { }

        public HttpCoreWrapper(string host, int port, string url)
            : base(host, port, url)
        {
        }

        public override void Disconnect()
        {
        }

        protected override void Connect()
        {
        }

        protected override void SendError(BinaryWriter writer, short errMsg, int protoVer)
        {
            base.SendError(writer, errMsg, protoVer);
        }

        /// <summary>
        /// This field holds the request between SendPacket and ReadResponse. Without a prior
        /// SendPacket, ReadResponse has nothing to read.
        /// </summary>
        WebRequest webReq;

        protected override void SendPacket(Packet p, BinaryWriter writer)
        {
            if (p == null) throw new ProtocolException("Only requests can be sent via CoreWrapper");
            // The scheme is always http, whatever the SSL settings elsewhere.
            webReq = WebRequest.Create($"http://{Server}:{Port}{url}");
            webReq.Method = "POST";
            p.ToStream(new BinaryWriter(webReq.GetRequestStream()));
        }

        protected override Packet ReadResponse(BinaryReader reader)
        {
            try
            {
                using (var resp = webReq.GetResponse())
                {
                    using (BinaryReader r = new BinaryReader(resp.GetResponseStream()))
                    {
                        // The response headers are copied into a dictionary, because HttpResponse
                        // is built here from headers and a reader rather than from the response
                        // object.
                        var headers = new Dictionary<string, string>();
                        foreach (var key in resp.Headers.AllKeys)
                        {
                            headers.Add(key, resp.Headers[key]);
                        }
                        return new HttpResponse(headers, r).RalmetraResponse;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is rewrapped with the target Uri, and the original is kept as the
                // inner exception.
                throw new Exception($"request at {Uri} failed: {ex.Message}", ex);
            }
        }
    }
}
