using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets;
using System;
using Ralmetra.Core.Comm.Events;
using System.IO;
using System.Net;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Comm.Packets.Basic;
using Ralmetra.Core.Comm.Packets.Requests;

namespace Ralmetra.Core.Comm.Client.Http
{
    /// <summary>
    /// Extends <see cref="Ralmetra.Core.Comm.Client.CoreConnection"/> to support HTTP. URL differs in DEV and PROD 
    /// environments. Server enviroment (DEV or PROD) can be set via <see cref="Ralmetra.Core.Comm.Client.Http.CoreWrapper.CoreUrl"/>. 
    /// This is static field so it is global to the whole application (it may require refactoring in future). 
    /// URL is no longer part of <see cref="Ralmetra.Core.Comm.Http.RequestUri"/> as the URL string (or some null value to indicate 
    /// that it should be used) is contructor parameter. The <see cref="Ralmetra.Core.Comm.Http.HttpRequest"/> which is used here 
    /// is immediate descendant of now obsolete <see cref="Ralmetra.Core.Comm.Http.AbstractHttpRequest"/> which hanldes mandatory 
    /// HTTP headers and integrate all <see cref="Ralmetra.Core.Comm.Packets.Requests.OmniRequest"/> 
    /// and <see cref="Ralmetra.Core.Comm.Packets.Responses.OmniResponse"/> with HTTP. 
    /// </summary>
    /// <example>
    /// var cw = new CoreWrapper(host);
    /// var omniResp = cw.SendPacket(new InboxGetReq());
    /// </example>
    /// <remarks>
    /// This class should extend params to create desired URL for any arbitrary server.
    /// </remarks>
    /// <seealso cref="Ralmetra.Core.Comm.Http.AbstractHttpRequest"/>
    /// <seealso cref="Ralmetra.Core.Comm.Http.RequestUri"/>
    public class CoreWrapper : CoreConnection
    {
        /// <summary>
        /// Default URL to server core handler. 
        /// </summary>
        public static string CORE_URL = "/core.aspx";

        /// <summary>
        /// URL to server core handler on DEV environment. 
        /// </summary>
        public const string CORE_URL_DEV = "/syncserver/core.aspx";

        /// <summary>
        /// URL to server core handler on PROD environment. 
        /// </summary>
        public const string CORE_URL_REL = "/core.aspx";

        /// <summary>
        /// Status 555 marks a maintenance reply with a text body; it is checked before the body is
        /// treated as a packet.
        /// </summary>
        private const int MaintenanceStatusCode = 555;

        /// <summary>
        /// Allows to change server URL on fly
        /// </summary>
        /// <value>The core URL.</value>
        public static string CoreUrl
        {
            // Falls back to CORE_URL while no override is set, and setting null restores the
            // fallback.
            get { return coreUrl ?? CORE_URL; }
            set { coreUrl = value; }
        }

        public const int DEFAULT_PORT = 80;

        protected string url;

        /// <summary>
        /// The last request sent. 
        /// </summary>
        private HttpWebRequest lastReq;
        private HttpWebResponse lastResp;
        private static string coreUrl;

        public virtual System.Uri Uri
        {
            get
            {
                // The scheme is always http, whatever the port.
                return new System.Uri(String.Format("http://{0}:{1}{2}", Server, Port, url));
            }
        }

        public CoreWrapper(string host)
            : this(host, DEFAULT_PORT, CoreUrl)
        { }

        public CoreWrapper(string host, int port)
            : this(host, port, CoreUrl)
        { }

        public CoreWrapper(string host, int port, string url)
            : base()
        {
            this.server = host;
            this.port = port;
            this.url = url;
        }

        public override bool IsConnected
        {
            // Connected means a response is still held. The request alone does not count, so
            // Disconnect clears the response.
            get { return lastResp != null; }
        }

        public void Disconnect(string reason)
        {
            if (lastResp != null)
            {
                try
                {
                    // Close failures are ignored so the response reference is always cleared.
                    lastResp.Close();
                }
                catch
                {
                }
                lastResp = null;
            }
            // IsConnected is false by this point, since lastResp was cleared above, so this branch
            // runs only if no response was held.
            if (client != null && IsConnected)
            {
                client.Close();
                client = null;
            }
        }

        public override void Disconnect()
        {
            Disconnect("");
        }

        protected override void SendError(BinaryWriter writer, short errMsg, int protoVer)
        {
            base.SendError(writer, errMsg, protoVer);
        }

        protected override void SendPacket(Packet p, BinaryWriter writer)
        {
            if (p == null)
            {
                throw new ProtocolException("Only requests can be sent via CoreWrapper");
            }
            // Releases any response left from the previous exchange before starting a new one.
            if (IsConnected)
            {
                Disconnect("sendPacket: was connectied");
            }

				lastReq = (HttpWebRequest) HttpWebRequest.Create(this.Uri);
				// Keep-alive is off, so each packet uses its own HTTP connection.
				lastReq.KeepAlive = false;
				if (ReadTimeout.HasValue) {
					lastReq.Timeout = ReadTimeout.Value;
				} else {
					lastReq.Timeout = READ_TIMEOUT;
				}

				var hreq = new HttpRequest (url, Server, p);
				hreq.Send (lastReq);
        }

        protected override Packet ReadResponse(BinaryReader reader)
        {
				HttpWebResponse hwr;
				// The response is kept in lastResp, so IsConnected stays true until Disconnect,
				// even after it is disposed below.
				try {
					lastResp = hwr = (HttpWebResponse) lastReq.GetResponse ();
				} catch (WebException we) when ((we.Response as HttpWebResponse)?.StatusCode == (HttpStatusCode)MaintenanceStatusCode) {
					lastResp = hwr = (HttpWebResponse) we.Response;
				}
				
				try {
					// Built before the status check, so it is created even for maintenance
					// replies.
					var httpResponse = new HttpResponse (lastResp);

					if (lastResp.StatusCode == (HttpStatusCode)MaintenanceStatusCode)
					{
                        using (Stream ns = lastResp.GetResponseStream())
                        {
                            using (var sr = new StreamReader(ns))
                            {
                                return ResponseFactory.ReadMaintenanceResponse(sr.ReadToEnd());
                            }
                        }
                    }

					return httpResponse.RalmetraResponse;
				}
				finally {
					if (hwr != null) hwr.Dispose ();
				}
        }

        public override String ToString()
        {
            return $"[CoreWrapper: Uri={Uri}]";
        }
    }
}
