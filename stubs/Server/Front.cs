// Stand-in for the book service's front (stubs/Server): its port takes plain HTTP and TLS alike, as
// the programs reach one address both ways (the app's Api3 and catalogue calls ask https on the
// sync port, its core calls plain http), and the secured core calls (activation, token) go to the
// sync port plus 363 over TLS. Each connection is told apart by its first byte (a TLS handshake
// record starts with 22); TLS is taken with a certificate made at start for 127.0.0.1, which the
// machine's user trusts as a device trusts the real service's, and the bytes are then carried both
// ways to the plain server, which listens on a loopback port of its own.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace StubServer
{
    public sealed partial class BookServer
    {
        /// <summary>What the programs add to the sync port for their secured calls.</summary>
        public const int SecurePortOffset = 363;

        /// <summary>The first byte of a TLS record that carries a handshake.</summary>
        private const byte TlsHandshake = 22;

        private static readonly Lazy<X509Certificate2> Certificate = new Lazy<X509Certificate2>(CreateTrustedCertificate);
        private TcpListener _frontListener;
        private TcpListener _secureListener;

        public int SecurePort => Port + SecurePortOffset;

        /// <summary>The loopback port the plain server listens on behind the front.</summary>
        private static int InnerPort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void StartFront()
        {
            _frontListener = new TcpListener(IPAddress.Loopback, Port);
            _secureListener = new TcpListener(IPAddress.Loopback, SecurePort);
            _frontListener.Start();
            _secureListener.Start();
            Task.Run(() => FrontAcceptLoop(_frontListener));
            Task.Run(() => FrontAcceptLoop(_secureListener));
        }

        private void StopFront()
        {
            _frontListener?.Stop();
            _secureListener?.Stop();
        }

        private async Task FrontAcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }

                _ = Task.Run(() => HandleFront(client));
            }
        }

        private async Task HandleFront(TcpClient client)
        {
            using (client)
            using (var inner = new TcpClient())
            {
                try
                {
                    var first = new byte[1];
                    if (await client.Client.ReceiveAsync(first, SocketFlags.Peek) == 0)
                    {
                        return;
                    }

                    Stream outer = client.GetStream();
                    if (first[0] == TlsHandshake)
                    {
                        var tls = new SslStream(outer);
                        await tls.AuthenticateAsServerAsync(Certificate.Value);
                        outer = tls;
                    }

                    await inner.ConnectAsync(IPAddress.Loopback, _innerPort);
                    using (outer)
                    {
                        var innerStream = inner.GetStream();
                        // Either side's end closes both: the answer has gone out once the plain server closes.
                        await Task.WhenAny(Carry(outer, innerStream), Carry(innerStream, outer));
                    }
                }
                catch (Exception e) when (e is IOException || e is AuthenticationException || e is SocketException)
                {
                    Console.Error.WriteLine($"front: {e.Message}");
                }
            }
        }

        private static async Task Carry(Stream from, Stream to)
        {
            try
            {
                await from.CopyToAsync(to);
                await to.FlushAsync();
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }

        /// <summary>A certificate for 127.0.0.1, put among the user's trusted roots once per process.</summary>
        private static X509Certificate2 CreateTrustedCertificate()
        {
            using var key = RSA.Create(2048);
            // A name of its own per run: a root of an earlier run that a killed process left in the
            // store under the same name would otherwise be taken as this one's issuer.
            var request = new CertificateRequest($"CN=127.0.0.1, OU={Guid.NewGuid():N}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(7));
            var certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(X509CertificateLoader.LoadCertificate(certificate.Export(X509ContentType.Cert)));
            }
            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Remove(certificate);
            };
            return certificate;
        }
    }
}
