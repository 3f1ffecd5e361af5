/*
 * Base for the API clients. It wraps GET, POST, PUT and DELETE so that every request passes
 * through FillHeaders before it is sent. Instances given no HttpClient share one static client.
 * Credentials set through SetCredentials, or through the chaining extension
 * WithBasicAuthentication, are kept on the instance and read at each send, so they apply only to
 * requests sent after they are set.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Ralmetra.Api.Auth.Client
{
    public abstract class BaseClient
    {
        /// <summary>
        /// Shared by every instance built without its own client, because Client falls back to it
        /// whenever _client is null.
        /// </summary>
        private static readonly HttpClient ClientInstance = new HttpClient();
        private readonly HttpClient _client;
        private string _basicAuthUser;
        private string _basicAuthPass;
        private HttpClient Client => _client ?? ClientInstance;
        protected string BaseUrl { get; }

        protected BaseClient(string baseUrl)
        {
            BaseUrl = baseUrl;
        }

        /// <summary>
        /// Sets only the client, and BaseUrl stays null.
        /// </summary>
        protected BaseClient(HttpClient client)
        {
            _client = client;
        }

        protected BaseClient(string baseUrl, HttpClient client)
        {
            BaseUrl = baseUrl;
            _client = client;
        }

        protected Task<HttpResponseMessage> GetAsync(string requestUri)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            FillHeaders(request.Headers);
            return Client.SendAsync(request);
        }

        protected Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, requestUri);
            FillHeaders(request.Headers);
            request.Content = content;
            return Client.SendAsync(request);
        }

        protected Task<HttpResponseMessage> PutAsync(string requestUri, HttpContent content)
        {
            var request = new HttpRequestMessage(HttpMethod.Put, requestUri);
            FillHeaders(request.Headers);
            request.Content = content;
            return Client.SendAsync(request);
        }

        protected Task<HttpResponseMessage> DeleteAsync(string requestUri)
        {
            var request = new HttpRequestMessage(HttpMethod.Delete, requestUri);
            FillHeaders(request.Headers);
            return Client.SendAsync(request);
        }

        /// <summary>
        /// Copies the chosen client's default headers onto the request. It adds Basic authorization
        /// only when the user name is non-empty and the password is non-null, so an empty password
        /// still produces the header.
        /// </summary>
        private void FillHeaders(HttpRequestHeaders headers)
        {
            foreach (var defaultRequestHeader in Client.DefaultRequestHeaders)
            {
                headers.Add(defaultRequestHeader.Key, defaultRequestHeader.Value);
            }
            if (!string.IsNullOrEmpty(_basicAuthUser) && _basicAuthPass != null)
            {
                // The value is the Base64 of the UTF-8 text user:password; for example, user a
                // with password b gives YTpi.
                headers.Authorization = new AuthenticationHeaderValue("Basic",
                    System.Convert.ToBase64String(
                        System.Text.Encoding.UTF8.GetBytes(_basicAuthUser + ":" + _basicAuthPass)));
            }
        }

        public void SetCredentials(string username, string password)
        {
            _basicAuthUser = username;
            _basicAuthPass = password;
        }
    }

    public static class BaseClientExtensions
    {
        /// <summary>
        /// Returns the same instance typed as its own class, so the call can be chained straight
        /// after construction.
        /// </summary>
        public static TClient WithBasicAuthentication<TClient>(this TClient client, string username, string password)
            where TClient : BaseClient
        {
            client.SetCredentials(username, password);
            return client;
        }
    }
}
