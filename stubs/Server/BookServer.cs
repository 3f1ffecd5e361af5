// Stand-in for the product's book service (stubs/Server): an HTTP server on 127.0.0.1 that answers
// the programs' own client calls from a folder of books and a JSON state file.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace StubServer
{
    public sealed partial class BookServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _account;
        private readonly string _password;
        private readonly int _innerPort = InnerPort();
        private DateTime? _paidUntil;

        public BookServer(int port, string booksFolder, string account, string password)
        {
            Port = port;
            _account = account ?? throw new ArgumentNullException(nameof(account));
            _password = password ?? throw new ArgumentNullException(nameof(password));
            State = ServerState.Load(booksFolder);
            Library = new Library(booksFolder, State);
            _listener.Prefixes.Add($"http://127.0.0.1:{_innerPort}/");
        }

        public int Port { get; }

        /// <summary>
        /// The address the resolver hands out, so the programs come back here; on port 80, the port
        /// the programs' core connections use by default, the host alone.
        /// </summary>
        public string Address => Port == 80 ? "127.0.0.1" : $"127.0.0.1:{Port}";

        public Library Library { get; }

        public ServerState State { get; }

        /// <summary>
        /// Subscription and purchase answer unpaid. Only an in-process caller (a test) may set a paid
        /// period; no command-line option, setting or file reaches this.
        /// </summary>
        public void SetPaidUntil(DateTime? utc) => _paidUntil = utc;

        private bool IsPaid => _paidUntil.HasValue && _paidUntil.Value > DateTime.UtcNow;

        /// <summary>The command line's account or one registered through the service; an operator's token (OperatorLogin) stands for its account's password.</summary>
        private bool IsAccount(string login, string password)
        {
            lock (State)
            {
                return (login == _account && password == _password) || State.Accounts.Any(a => a.Login == login && a.Password == password)
                    || (password != null && State.OperatorTokens.TryGetValue(password, out string owner) && owner == login);
            }
        }

        public void Start()
        {
            Library.Scan();
            _listener.Start();
            Task.Run(AcceptLoop);
            StartFront();
        }

        public void Dispose()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }

            _listener.Close();
            StopFront();
        }

        private async Task AcceptLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string path = request.Url.AbsolutePath.TrimEnd('/');
                if (!Route(request, response, path))
                {
                    WriteText(response, 404, "no such call: " + request.HttpMethod + " " + path);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"{request.HttpMethod} {request.Url}: {e}");
                WriteText(response, 500, e.Message);
            }
            finally
            {
                response.Close();
            }
        }

        private bool Route(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            if (path.Equals("/svc/sync/core.aspx", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST")
            {
                HandleCore(request, response);
                return true;
            }

            // The desktop program's analytics hits (its RALMETRA_KINDLE_ANALYTICS address): taken and dropped.
            if (path.Equals("/collect", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST")
            {
                return true;
            }

            if (OperatorOf(path) is { } domain)
            {
                HandleOperatorLogin(request, response, domain);
                return true;
            }

            if (path.StartsWith(KindleContentPath, StringComparison.OrdinalIgnoreCase))
            {
                return HandleKindleContent(request, response, path);
            }

            if (path.StartsWith(AudioPath, StringComparison.OrdinalIgnoreCase))
            {
                return HandleAudioFile(request, response, path);
            }

            if (path.StartsWith(BannerPath, StringComparison.OrdinalIgnoreCase))
            {
                return HandleBanner(request, response, path);
            }

            if (path.StartsWith(CataloguePath, StringComparison.OrdinalIgnoreCase))
            {
                return HandleCatalogue(request, response, path);
            }

            if (path.StartsWith("/v2/", StringComparison.OrdinalIgnoreCase))
            {
                return HandleAuthApi(request, response, path);
            }

            if (path.StartsWith(ReviewsServicePath + ReviewsPath, StringComparison.OrdinalIgnoreCase))
            {
                return HandleReviews(request, response, path.Substring(ReviewsServicePath.Length));
            }

            if (path.StartsWith("/v1/", StringComparison.OrdinalIgnoreCase))
            {
                return HandleApi3(request, response, path);
            }

            if (path.StartsWith(Api3ServicePath + "/v1/", StringComparison.OrdinalIgnoreCase))
            {
                return HandleApi3(request, response, path.Substring(Api3ServicePath.Length));
            }

            return false;
        }

        private static void WriteText(HttpListenerResponse response, int status, string text, string type = "text/plain")
        {
            response.StatusCode = status;
            response.ContentType = type + "; charset=utf-8";
            byte[] body = Encoding.UTF8.GetBytes(text);
            response.OutputStream.Write(body, 0, body.Length);
        }

        private static void WriteJson(HttpListenerResponse response, object value)
        {
            response.ContentType = "application/json; charset=utf-8";
            byte[] body = Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(value));
            response.OutputStream.Write(body, 0, body.Length);
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}
