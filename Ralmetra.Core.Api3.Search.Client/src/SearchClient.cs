/*
 * Calls an HTTP search service. It builds a GET query from a SearchRequest, sends it to
 * "/v1/search" under a base URL, and turns the JSON reply into a SearchResult. The synchronous and
 * asynchronous interface methods follow the same steps. First they build the query string and send
 * the request. CheckResponse then maps status 555 to a result, or throws for other non-success
 * codes. Finally the body is deserialized, and a result whose Authors is null is rejected. The
 * caller supplies the HttpClient, and it is held for the object's lifetime.
 */
namespace Ralmetra.Core.Api3.Search.Client
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web;

    using Ralmetra.Core.Api3.Search;

    using Newtonsoft.Json;

    public class SearchClient : IAsyncMultiSearchApi, IMultiSearchApi
    {
        private readonly HttpClient client;

        private readonly string searchUrl;

        /// <summary>
        /// Status 555 is handled as a maintenance reply rather than an error, and the number is
        /// cast into SearchStatus unchanged.
        /// </summary>
        private const int MaintenanceStatusCode = 555;

        public SearchClient(HttpClient client, string baseUrl)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));
            if (baseUrl == null)
                throw new ArgumentNullException(nameof(baseUrl));
            // The parsed uri is discarded. The check only rejects strings that are not absolute
            // URLs, and the original string is used below.
            if (!Uri.TryCreate(baseUrl, UriKind.Absolute, out var uri))
                throw new ArgumentOutOfRangeException(nameof(baseUrl), baseUrl, "not a valid url");
            this.client = client;
            searchUrl = baseUrl.TrimEnd('/') + "/v1/search";
        }

        /// <summary>
        /// Limit and the URL-encoded SearchPhrase are always sent. Every other parameter is
        /// appended only when it is non-zero, true, has a value, or for the width differs from 240.
        /// For example, Limit 10 with phrase "red fox" and nothing else set gives
        /// "Limit=10&amp;SearchPhrase=red+fox".
        /// </summary>
        private static string GetRequestQueryString(SearchRequest request)
        {
            var requestQueryString = $"{nameof(request.Limit)}={request.Limit}" + "&SearchPhrase=" +
                                     HttpUtility.UrlEncode(request.SearchPhrase);
            if (request.Offset != 0)
                requestQueryString += $"&{nameof(request.Offset)}={request.Offset}";
            if (request.AllowAudio)
                requestQueryString += "&AllowAudio=true";
            if (request.AllowPaper)
                requestQueryString += "&AllowPaper=true";
            if (request.OnlyUnlimited)
                requestQueryString += "&OnlyUnlimited=true";
            if (request.PreferredImageWidth != 240)
                requestQueryString += $"&{nameof(request.PreferredImageWidth)}={request.PreferredImageWidth}";
            if (request.EinkImage)
                requestQueryString += "&EinkImage=true";
            // ItemType is sent as its underlying integer, while Collection below is sent as its
            // ToString() text.
            if (request.ItemType.HasValue)
                requestQueryString += $"&{nameof(request.ItemType)}={(int)request.ItemType.Value}";
            if (request.Collection.HasValue)
                requestQueryString += $"&{nameof(request.Collection)}={request.Collection.ToString()}";
            if (request.IsFromWeb)
                requestQueryString += $"&{nameof(request.IsFromWeb)}=true";
            if (request.IsFromIos)
                requestQueryString += $"&{nameof(request.IsFromIos)}=true";
            if (request.IsFromGplay)
                requestQueryString += $"&{nameof(request.IsFromGplay)}=true";
            if (request.IsLibraryUnlimited)
                requestQueryString += $"&{nameof(request.IsLibraryUnlimited)}=true";

            return requestQueryString;
        }

        SearchResult IMultiSearchApi.Search(SearchRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            var requestQueryString = GetRequestQueryString(request);

            var requestUrl = searchUrl + "?" + requestQueryString;
            // Blocks on each async call, and the response is disposed when the block exits,
            // including when an exception is thrown.
            using (var res = client.GetAsync(requestUrl).GetAwaiter().GetResult())
            {
                var checkResponse = CheckResponse(res).GetAwaiter().GetResult();
                if (checkResponse != null)
                    return checkResponse;
                var body = res.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                var result = JsonConvert.DeserializeObject<SearchResult>(body);
                // A body that parses to null or to an object without Authors counts as a failure,
                // and the raw body is put in the exception message.
                if (result?.Authors == null)
                    throw new IOException("Failed to deserialize service response:\r\n" + body);
                return result;
            }
        }

        async Task<SearchResult> IAsyncMultiSearchApi.SearchAsync(SearchRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            var requestQueryString = GetRequestQueryString(request);

            var requestUrl = searchUrl + "?" + requestQueryString;
            using (var res = await client.GetAsync(requestUrl).ConfigureAwait(false))
            {
                var checkResponse = await CheckResponse(res);
                if (checkResponse != null)
                    return checkResponse;
                var body = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
                var result = JsonConvert.DeserializeObject<SearchResult>(body);
                if (result?.Authors == null)
                    throw new IOException("Failed to deserialize service response:\r\n" + body);
                return result;
            }
        }

        /// <summary>
        /// Returns null for a success status so the caller goes on to read and deserialize the
        /// body. A 555 reply becomes a result whose Message is the response text.
        /// </summary>
        private async Task<SearchResult> CheckResponse(HttpResponseMessage httpResponse)
        {
            SearchResult searchResult = null;
            if (httpResponse.StatusCode == (HttpStatusCode)MaintenanceStatusCode)
            {
                searchResult = new SearchResult {Status = (SearchStatus) MaintenanceStatusCode, Message = await httpResponse.Content.ReadAsStringAsync()};
            }
            else
            {
                httpResponse.EnsureSuccessStatusCode();
            }

            return searchResult;
        }
    }
}
