/*
 * Provides an abstract base for TCP client connections: the public constructor stores host and
 * port and connects at once, wrapping the socket stream in a BinaryReader and BinaryWriter for
 * subclasses. Host names resolve through a static cache shared by all connections and guarded by a
 * lock, and each lookup is waited on for up to CONNECTION_TIMEOUT. When timeouts are requested,
 * the connect prefers an IPv4 address and fails with ConnectionTimeoutException if it does not
 * complete in time. The socket's send and receive timeouts are then copied onto the network
 * stream. Dispose closes everything and nulls the fields, so a later Connect opens a fresh
 * connection.
 */
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Events;
using Ralmetra.Core.Comm.Client.Events;
using Ralmetra.Core.Comm.Exceptions;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ralmetra.Core.Comm.Client
{
    /// <summary>
    /// klasa bazowa dla połączeń
    /// wirtualizuje część związaną z tcp i LiME oraz udostępnia protokół wymiany wiadomości
    /// </summary>
    public abstract class Connection : AbstractConnection
    {
        /// <summary>
        /// Both wrap the one network stream of client; Connect replaces them together and Dispose
        /// closes and nulls them together.
        /// </summary>
        protected BinaryReader reader;
        protected BinaryWriter writer;

        #region properties

        protected String server;

        /// <summary>
        /// nazwa albo adres IP serwera
        /// </summary>
        public String Server { get { return server; } }

        protected int port;

        /// <summary>
        /// port TCP
        /// </summary>
        public int Port { get { return port; } }

        protected string sessionId;
        public string SessionId { get { return sessionId; } }

        #endregion

        #region Events

        /// <summary>
        /// Event wywoływany po otrzymaniu pakietu typu error
        /// </summary>
        public event RecvErrorHandler OnErrorReceived;

        /// <summary>
        /// Event wywoływany po otrzymaniu pakietu disconnecting
        /// </summary>
        public event ClientDisconnectingHandler OnDisconnecting;

        #endregion

        #region consts for connection
        /// <summary>
        /// All three values are milliseconds, as passed to SendTimeout, ReceiveTimeout and WaitOne.
        /// </summary>
        protected const int WRITE_TIMEOUT = 2000;
        protected const int READ_TIMEOUT = 30000;
        protected const int CONNECTION_TIMEOUT = 15000;
        #endregion

        /// <summary>
        /// Static, so every connection in the process shares it; each read and write takes
        /// lock(dnsCache).
        /// </summary>
        private static readonly LimitedSizeDictionary<string, IPHostEntry> dnsCache = new LimitedSizeDictionary<string, IPHostEntry>(1);

        /// <summary>
        /// Leaves server, port and client unset and does not connect.
        /// </summary>
        internal Connection(): base()
        {
        }

        /// <summary>
        /// tworzy obiekt połączenia
        /// </summary>
        /// <param name="host">nazwa albo adresIP serwera</param>
        /// <param name="port">nr portu TCP</param>
        public Connection(String host, int port): base()
        {
            server = host;
            this.port = port;
            // Connecting here means a failed lookup or connect throws out of the constructor.
            Connect();
        }

        /// <summary>
        /// Oczekuje na zlecenia od serwera. <b>Tylko dla połączeń very long lived</b>
        /// </summary>
        public override void Serve()
        {
            throw new NotImplementedException();
        }

        public virtual void Disconnect()
        {
        }

        /// <summary>
        /// rozłącza połączenie z serwerem i zwalnia zasoby
        /// </summary>
        public virtual void Dispose()
        {
            // Disconnect runs while the streams are still open; any exception it throws is
            // swallowed so the socket and streams are still closed.
            try
            {
                Disconnect();
            }
            catch { }
            if (client != null)
                client.Close();
            if (reader != null)
                reader.Close();
            if (writer != null)
                writer.Close();
            // Nulling client lets a later Connect see client == null and open a new connection.
            client = null;
            reader = null;
            writer = null;
        }

        /// <summary>
        /// wywołuje event
        /// </summary>
        /// <param name="args"></param>
        protected void fireErrorRecvEvent(ResponseEventArgs args)
        {
            // The null check skips the call when no handler is subscribed.
            if (OnErrorReceived != null)
                OnErrorReceived(args);
        }

        /// <summary>
        /// wywołuje event
        /// </summary>
        protected void fireDisconnectingEvent()
        {
            if (OnDisconnecting != null)
                OnDisconnecting(this);
        }

        /// <summary>
        /// sprawdza, czy typ odpowiedzi jest taki jaki oczekujemy
        /// w przeciwnym razie rzuca wyjątek UnexpectedResponseException
        /// </summary>
        /// <param name="resp"></param>
        /// <param name="expectedType"></param>
        protected void CheckResponseType(Packet resp, short expectedType)
        {
            // For example, expectedType 5 with a response of type 7 throws "Received message type
            // = 7 when 5 was expected".
            if (resp.Type != expectedType)
                throw new UnexpectedResponseException("Received message type = " + resp.Type.ToString() + " when " +
                    expectedType.ToString() + " was expected");
        }

        protected override void Connect()
        {
            // Reconnects only when there is no client or the socket reports it is not connected;
            // otherwise the existing reader and writer stay in use.
            if (client == null || !client.Connected)
            {
                client = ConnectTcpClient(server, port, true);
                reader = new BinaryReader(client.GetStream());
                writer = new BinaryWriter(client.GetStream());
            }
        }

        /// <summary>
        /// Read only when a client is created, so a change takes effect on the next connection.
        /// </summary>
        public int? ReadTimeout { get; set; }

        public TcpClient ConnectTcpClient(string server, int port, bool setTimeouts)
        {
            IPHostEntry dns = null;
            dns = GetServerIp(server);
            TcpClient client = new TcpClient();
            if (setTimeouts)
            {
                client.SendTimeout = WRITE_TIMEOUT;
                // With ReadTimeout null this gives 30000 ms; with ReadTimeout 5000 it gives 5000
                // ms.
                client.ReceiveTimeout = ReadTimeout ?? READ_TIMEOUT;
                timeoutConnect(CONNECTION_TIMEOUT, client, dns, port);
            }
            else
            {
                // Without timeouts, the blocking connect uses the first resolved address whatever
                // its address family.
                var endPoint = new IPEndPoint(IPAddress.Parse(dns.AddressList[0].ToString()), port);
                client.Connect(endPoint);
            }
            try
            {
                // Copies the socket timeouts onto the stream so BinaryReader and BinaryWriter
                // calls also time out; any failure here is ignored and the client is still
                // returned.
                if (client.GetStream().CanTimeout)
                {
                    client.GetStream().ReadTimeout = client.ReceiveTimeout;
                    client.GetStream().WriteTimeout = client.SendTimeout;
                }
            }
            catch { }
            return client;
        }

        /// <summary>
        /// Follows the same steps as ConnectTcpClient; only the connect without timeouts is
        /// awaited, while the lookup and the timed connect run synchronously.
        /// </summary>
        public async Task<TcpClient> ConnectTcpClientAsync(string server, int port, bool setTimeouts)
        {
            IPHostEntry dns = null;
            dns = GetServerIp(server);
            TcpClient client = new TcpClient();
            if (setTimeouts)
            {
                client.SendTimeout = WRITE_TIMEOUT;
                client.ReceiveTimeout = ReadTimeout ?? READ_TIMEOUT;
                timeoutConnect(CONNECTION_TIMEOUT, client, dns, port);
            }
            else
                await client.ConnectAsync(dns.AddressList[0], port);
            try
            {
                if (client.GetStream().CanTimeout)
                {
                    client.GetStream().ReadTimeout = client.ReceiveTimeout;
                    client.GetStream().WriteTimeout = client.SendTimeout;
                }
            }
            catch { }
            return client;
        }

        private static IPHostEntry GetServerIp(string server)
        {
            lock (dnsCache)
            {
                // A cache hit returns the stored entry without a new lookup.
                if (dnsCache.ContainsKey(server))
                {
                    return dnsCache[server];
                }
            }
            IPHostEntry ip = null;
            using (ManualResetEvent dnsWait = new ManualResetEvent(false))
            {
                // The lookup runs asynchronously so the wait below can bound it; the callback
                // stores the entry, or null on failure, and then signals.
                Dns.BeginGetHostEntry(server, res =>
                {
                    try
                    {
                        ip = Dns.EndGetHostEntry(res);
                    }
                    catch
                    {
                        ip = null;
                    }
                    finally
                    {
                        // Set is guarded because the wait may already have timed out and the using
                        // block disposed the event.
                        try
                        {
                            dnsWait.Set();
                        }
                        catch { }
                    }
                }, null);
                // On timeout the pending lookup is abandoned and nothing is cached.
                if (!dnsWait.WaitOne(CONNECTION_TIMEOUT))
                {
                    throw new DnsException(server, "connection timeout");
                }
                if (ip == null)
                {
                    throw new DnsException(server);
                }
            }
            // Only successful lookups reach the cache; the lock is not held while resolving, so
            // two threads may resolve the same name and the later write wins.
            lock (dnsCache)
            {
                dnsCache[server] = ip;
            }
            return ip;
        }

        private static void timeoutConnect(int timeout, TcpClient client, IPHostEntry dns, int port)
        {
            using (AutoResetEvent connected = new AutoResetEvent(false))
            {
                // Picks the first InterNetwork (IPv4) address: for [IPv6, IPv4] the loop advances
                // once and takes the IPv4 entry; when no IPv4 exists, the loop ends on the last
                // entry.
                IPAddress dnsEntry = dns.AddressList[0];
                int i = 1;
                while (i < dns.AddressList.Length && dnsEntry.AddressFamily != AddressFamily.InterNetwork)
                {
                    dnsEntry = dns.AddressList[i++];
                }
                client.BeginConnect(IPAddress.Parse(dnsEntry.ToString()), port, ar =>
                {
                    // EndConnect is called only when the socket reports it connected.
                    if (client.Connected)
                    {
                        client.EndConnect(ar);
                    }
                    try
                    {
                        connected.Set();
                    }
                    catch (Exception) { } // event was closed, but we do not care
                }, null);
                // Waits up to CONNECTION_TIMEOUT milliseconds for the callback to signal.
                if (!connected.WaitOne(CONNECTION_TIMEOUT, true))
                {
                    throw new ConnectionTimeoutException(String.Format("connection to {0}:{1} timed out after {2}", dnsEntry.ToString(), port, CONNECTION_TIMEOUT));
                }
                // The callback also signals after a failed attempt, so the connected state is what
                // tells success from failure.
                if (!client.Connected)
                {
                    throw new ConnectionTimeoutException(String.Format("failed to connect to {0}:{1}", dnsEntry.ToString(), port));
                }
            }
        }

        private static async Task TimeoutConnectAsync(int timeout, TcpClient client, IPHostEntry dns, int port)
        {
            // Tries all resolved addresses; whichever of the connect and the delay finishes first
            // ends the wait, and the connected check decides the outcome.
            var connectTask = client.ConnectAsync(dns.AddressList, port);
            var timeoutTask = Task.Delay(TimeSpan.FromMilliseconds(timeout));
            await Task.WhenAny(connectTask, timeoutTask);
            if (!client.Connected)
            {
                throw new ConnectionTimeoutException(String.Format("failed to connect to {0}:{1}. timeout={2}", dns.AddressList.First(), port, timeout));
            }
        }
    }
}
