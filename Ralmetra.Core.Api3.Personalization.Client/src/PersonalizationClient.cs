/*
 * Fetches personalized or anonymous recommendation lists from an HTTP service and deserializes the
 * JSON reply into PersonalizedContent, in both blocking and async forms. Each call builds a URL
 * from the base URL fixed at construction plus the image width and client flags, sends it through
 * the shared HttpClient, then passes the response to CheckResponse before parsing. Personalized
 * requests carry either Basic auth with the user's password or a "Ralmetra" scheme whose token is
 * an HMAC-SHA256 of the login keyed by the API secret. The synchronous members block on the async
 * HttpClient calls.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Ralmetra.Core.Api3.Personalization;
using Newtonsoft.Json;

namespace Ralmetra.Core.Api3.Personalization.Client
{
    public class PersonalizationClient : IAsyncPersonalizedListRetriever, IPersonalizedListRetriever
    {
        private readonly HttpClient client;
        private readonly bool isWebClient;
        private readonly bool isIosClient;
        private readonly bool isGplayClient;
        private readonly byte[] apiSecret;

        private readonly string recommendationsUrl;
        private readonly string anonymousUrl;

        /// <summary>
        /// A reply with this status becomes a PersonalizedContent with a maintenance status instead
        /// of an exception.
        /// </summary>
        private const int MaintenanceStatusCode = 555;

        /// <summary>
        /// Any non-blank apiSecret also marks the instance as a web client, which adds
        /// "&amp;web=true" to anonymous URLs.
        /// </summary>
        public PersonalizationClient(HttpClient client, string baseUrl, string apiSecret = null, bool isIosClient = false, bool isGplayClient = false)
            : this(client, baseUrl, !String.IsNullOrWhiteSpace(apiSecret), apiSecret, isIosClient, isGplayClient)
        {
        }

        public PersonalizationClient(HttpClient client, string baseUrl, bool isWebClient, string apiSecret = null, bool isIosClient = false, bool isGplayClient = false)
        {
            if (client == null)
                throw new ArgumentNullException("client");

            if (baseUrl == null)
                throw new ArgumentNullException("baseUrl");

            Uri url;
            if (!Uri.TryCreate(baseUrl, UriKind.Absolute, out url))
                throw new ArgumentOutOfRangeException("baseUrl", baseUrl, "not a valid url");

            this.client = client;
            this.isWebClient = isWebClient;
            this.isIosClient = isIosClient;
            this.isGplayClient = isGplayClient;
            // A blank or whitespace secret is stored as null, so a missing secret fails only
            // later, when a password-less personalized request needs the Ralmetra header.
            this.apiSecret = String.IsNullOrWhiteSpace(apiSecret)
                ? null
                : Encoding.UTF8.GetBytes(apiSecret);

            this.recommendationsUrl = baseUrl.TrimEnd('/') + "/v1/recommendation?img=";
            this.anonymousUrl = baseUrl.TrimEnd('/') + "/v1/anonymouslists?img=";
        }

        private AuthenticationHeaderValue GetBasicAuthHeader(string login, string pass)
        {
            var userInPass = Encoding.UTF8.GetBytes(login + ":" + pass);
            return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(userInPass));
        }

        private AuthenticationHeaderValue GetRalmetraAuthHeader(string login)
        {
            if (apiSecret == null)
                throw new InvalidOperationException("Cannot query for recommendations without user password." +
                     "You need to set apiSecret in ctor to enable this feature.");

            using (var hmac = new HMACSHA256(apiSecret))
            {
                // BitConverter gives uppercase hex pairs joined by dashes; removing them leaves 64
                // characters for the 32-byte hash, and the header value is Base64 of "login:hex".
                var secret = BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(login))).Replace("-", String.Empty);
                var userInPass = Encoding.UTF8.GetBytes(login + ":" + secret);

                return new AuthenticationHeaderValue("Ralmetra", Convert.ToBase64String(userInPass));
            }
        }


        private HttpRequestMessage ConvertToHttpRequest(PersonalizationRequest request)
        {

            // Width 300 with EinkImage set on an iOS client gives
            // ".../v1/recommendation?img=300&eink=true&ios=true"; the web flag is added only to
            // anonymous URLs.
            string url = recommendationsUrl + request.PreferredImageWidth.ToString();

            if (request.EinkImage)
                url += "&eink=true";

            AddParameterForOs(ref url);
            
            // A blank password selects the HMAC header, which throws InvalidOperationException
            // when no secret was configured.
            return new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(url),
                Headers =
                {
                    Authorization = String.IsNullOrWhiteSpace(request.Password)
                    ? GetRalmetraAuthHeader(request.Login)
                    : GetBasicAuthHeader(request.Login, request.Password)
                }
            };
        }

        private PersonalizedContent GetPersonalizedContent(HttpResponseMessage resp)
        {
            // CheckResponse returns non-null only for the maintenance status; other failures throw
            // there, so reaching the body read means a success code.
            var checkResult = CheckResponse(resp).GetAwaiter().GetResult();
            if (checkResult != null) return checkResult;
           
            var responseJson = resp.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            var content = JsonConvert.DeserializeObject<PersonalizedContent>(responseJson);

            // A reply without Lists, including a "null" body, is treated as unreadable, and the
            // raw body is put in the exception message.
            if (content?.Lists == null)
                throw new IOException("Failed to deserialize service response:\r\n" + responseJson);

            return content;
        }

        private async Task<PersonalizedContent> GetPersonalizedContentAsync(HttpResponseMessage resp)
        {
            var checkResult = await CheckResponse(resp);
            if (checkResult != null) return checkResult;

            var responseJson = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            var content = JsonConvert.DeserializeObject<PersonalizedContent>(responseJson);
            if (content?.Lists == null)
                throw new IOException("Failed to deserialize service response:\r\n" + responseJson);

            return content;
        }

        PersonalizedContent IPersonalizedListRetriever.GetPersonalizedContent(PersonalizationRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            var httpReq = ConvertToHttpRequest(request);
            // The response is disposed only after its content has been read and deserialized
            // inside the using block.
            using (var resp = client.SendAsync(httpReq).GetAwaiter().GetResult())
                    return GetPersonalizedContent(resp);
        }

        async Task<PersonalizedContent> IAsyncPersonalizedListRetriever.GetPersonalizedContentAsync(PersonalizationRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            var httpReq = ConvertToHttpRequest(request);
            using (var resp = await client.SendAsync(httpReq))
            {
                    return await GetPersonalizedContentAsync(resp).ConfigureAwait(false);
            }
        }
        
        async Task<PersonalizedContent> IAsyncPersonalizedListRetriever.GetAnonymousContentAsync(int imageWidth)
        {
            // Anonymous requests send no Authorization header.
            using (var resp = await client.GetAsync(GetAnonymousUrl(imageWidth)).ConfigureAwait(false))
            {
                return await GetPersonalizedContentAsync(resp).ConfigureAwait(false);
            }
        }

        PersonalizedContent IPersonalizedListRetriever.GetAnonymousContent(int imageWidth)
        {
            // Zero or negative widths are rejected before any request is sent.
            if (imageWidth <= 0)
                throw new ArgumentOutOfRangeException("imageWidth", imageWidth, "must be positive");

            using (var resp = client.GetAsync(GetAnonymousUrl(imageWidth)).GetAwaiter().GetResult())
            {
                return GetPersonalizedContent(resp);
            }
        }

        private string GetAnonymousUrl(int imageWidth)
        {
            string url = anonymousUrl + imageWidth.ToString();
            if (isWebClient)
                url += "&web=true";

            AddParameterForOs(ref url);

            return url;
        }

        /// <summary>
        /// Both flags are checked separately, so a client marked iOS and Google Play gets
        /// "&amp;ios=true&amp;gplay=true".
        /// </summary>
        private void AddParameterForOs(ref string url)
        {
            if (isIosClient)
            {
                url += "&ios=true";
            }
            if (isGplayClient)
            {
                url += "&gplay=true";
            }
        }
        private async Task<PersonalizedContent> CheckResponse(HttpResponseMessage httpResponse)
        {
            PersonalizedContent content = null;

            // The numeric 555 is cast both ways: compared as an HttpStatusCode and stored as a
            // PersonalContentStatus with the same value, with the response body as Message.
            if (httpResponse.StatusCode == (System.Net.HttpStatusCode)MaintenanceStatusCode)
            {

                content = new PersonalizedContent
                {
                    Status = (PersonalContentStatus)MaintenanceStatusCode,
                    Message = await httpResponse.Content.ReadAsStringAsync()
                };
            }
            else
            {
                // Any other non-success code throws HttpRequestException; success falls through
                // with null so the caller goes on to deserialize.
                httpResponse.EnsureSuccessStatusCode();
            }


            return content;
        }
    }
}
