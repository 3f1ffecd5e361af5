// Stand-in for the book service's TLS side: the programs' secured core calls (activation, token)
// go to the sync port plus 363 over https. This front takes them on that port with a certificate
// made at start for 127.0.0.1, which the machine's user trusts as a device trusts the real
// service's, and hands each request on to the plain server.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Authentication;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace StubServer
{
    public sealed partial class BookServer
    {
        /// <summary>What the programs add to the sync port for their secured calls.</summary>
        public const int SecurePortOffset = 363;

        private static readonly Lazy<X509Certificate2> Certificate = new Lazy<X509Certificate2>(CreateTrustedCertificate);
        private static readonly HttpClient Forward = new HttpClient();
        private TcpListener _secureListener;

        public int SecurePort => Port + SecurePortOffset;

        private void StartSecureFront()
        {
            _secureListener = new TcpListener(IPAddress.Loopback, SecurePort);
            _secureListener.Start();
            Task.Run(SecureAcceptLoop);
        }

        private async Task SecureAcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _secureListener.AcceptTcpClientAsync();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }

                _ = Task.Run(() => HandleSecure(client));
            }
        }

        private async Task HandleSecure(TcpClient client)
        {
            using (client)
            using (var tls = new SslStream(client.GetStream()))
            {
                try
                {
                    await tls.AuthenticateAsServerAsync(Certificate.Value);
                    var head = ReadHead(tls).Split("\r\n");
                    var requestLine = head[0].Split(' ');
                    var headers = head.Skip(1).Where(h => h.Contains(':'))
                        .ToDictionary(h => h.Substring(0, h.IndexOf(':')).Trim(), h => h.Substring(h.IndexOf(':') + 1).Trim(), StringComparer.OrdinalIgnoreCase);
                    if (headers.TryGetValue("Expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                        await tls.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                    var body = new byte[headers.TryGetValue("Content-Length", out var length) ? int.Parse(length) : 0];
                    await tls.ReadExactlyAsync(body);

                    using var request = new HttpRequestMessage(new HttpMethod(requestLine[0]), $"http://127.0.0.1:{Port}{requestLine[1]}");
                    if (body.Length > 0 || requestLine[0] == "POST")
                    {
                        request.Content = new ByteArrayContent(body);
                        if (headers.TryGetValue("Content-Type", out var contentType))
                            request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                    using var response = await Forward.SendAsync(request);
                    var answer = await response.Content.ReadAsByteArrayAsync();
                    var type = response.Content.Headers.ContentType?.ToString() ?? "application/octet-stream";
                    await tls.WriteAsync(Encoding.ASCII.GetBytes(
                        $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}\r\nContent-Type: {type}\r\nContent-Length: {answer.Length}\r\nConnection: close\r\n\r\n"));
                    await tls.WriteAsync(answer);
                }
                catch (Exception e) when (e is IOException || e is AuthenticationException || e is HttpRequestException)
                {
                    Console.Error.WriteLine($"secure front: {e.Message}");
                }
            }
        }

        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                var b = stream.ReadByte();
                if (b < 0)
                    throw new IOException("connection closed in the request head");
                head.Append((char)b);
            }
            return head.ToString();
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
