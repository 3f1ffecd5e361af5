/*
 * Calls a remote reviews service over HTTP to fetch, delete and create or update reviews, in
 * blocking and awaitable forms. Each operation checks its argument, builds a signed request with
 * ReviewsRequestBuilder from the ReviewsClientData credentials, and passes a send delegate to
 * HandleRequest or HandleRequestAsync. Those helpers bound the call with a timeout token and map
 * status 555 to a ServerMaintenance result. They turn other failing statuses into
 * HttpRequestException or a requests-limit exception, and otherwise deserialize the JSON body into
 * the requested result type. The caller supplies the HttpClient, and nothing here disposes it.
 */
using Ralmetra.Core.Api3.Reviews.Exceptions;
using Ralmetra.Core.Api3.Reviews.Interfaces;
using Ralmetra.Core.Api3.Reviews.Requests;
using Ralmetra.Core.Api3.Reviews.Results;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Ralmetra.Core.Api3.Reviews.Client
{
    public class ReviewsClient : IAsyncReviewApi, IReviewApi
    {
        /// <summary>
        /// Status code treated as server maintenance. It is checked before EnsureSuccessStatusCode,
        /// which would otherwise throw for it because 555 lies outside 200–299.
        /// </summary>
        private const int MaintenanceStatusCode = 555;
        private readonly HttpClient client;
        private readonly string reviewsUrl;
        private readonly ReviewsClientData clientData;

        public ReviewsClient(HttpClient client, ReviewsClientData clientData)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }
            if (clientData == null)
            {
                throw new ArgumentNullException(nameof(clientData));
            }

            this.client = client;
            this.clientData = clientData;
            // All trailing slashes are trimmed, so exactly one slash joins the base to v1/reviews,
            // even for a base ending in "//". The URL is computed once and reused by every call.
            this.reviewsUrl = $"{clientData.BaseUrl.TrimEnd('/')}/v1/reviews";
        }

        /// <summary>
        /// These are explicit interface implementations, reachable only through an IReviewApi or
        /// IAsyncReviewApi reference and not through a ReviewsClient variable.
        /// </summary>
        GetReviewResult IReviewApi.GetReview(long bookId)
        {
            // Zero is rejected as a missing id before any request is built, and it raises
            // ArgumentNullException rather than an out-of-range error.
            if (bookId == default(long))
            {
                throw new ArgumentNullException(nameof(bookId));
            }

            // For bookId 42 this yields the reviews URL followed by ?bookid=42.
            var url = string.Format("{0}?bookid={1}", reviewsUrl, bookId);
            var clientRequest = new ReviewsRequestBuilder()
                .Create(HttpMethod.Get, url)
                .SetApiKey(clientData.SecretKey)
                .SetUserData(clientData.Username, clientData.Password)
                .Build();

            // The delegate blocks on SendAsync so the synchronous HandleRequest can still apply
            // its timeout token and error mapping.
            return this.HandleRequest<GetReviewResult>(token => client.SendAsync(clientRequest, token).GetAwaiter().GetResult());
        }

        async Task<GetReviewResult> IAsyncReviewApi.GetReviewAsync(long bookId)
        {
            if (bookId == default(long))
            {
                throw new ArgumentNullException(nameof(bookId));
            }

            var url = string.Format("{0}?bookid={1}", reviewsUrl, bookId);
            var clientRequest = new ReviewsRequestBuilder()
                .Create(HttpMethod.Get, url)
                .SetApiKey(clientData.SecretKey)
                .SetUserData(clientData.Username, clientData.Password)
                .Build();

            return await this.HandleRequestAsync<GetReviewResult>(token => this.client.SendAsync(clientRequest, token))
                .ConfigureAwait(false);
        }

        BaseReviewResult IReviewApi.DeleteReview(Guid id)
        {
            // Guid.Empty is treated as a missing id.
            if (id == default(Guid))
            {
                throw new ArgumentNullException(nameof(id));
            }
            // The Guid is written in its default hyphenated form, and the delete is sent as a POST
            // to this path rather than as HTTP DELETE.
            var url = $"{reviewsUrl}/{id}/delete";

            var clientRequest = new ReviewsRequestBuilder()
                .Create(HttpMethod.Post, url)
                .SetApiKey(clientData.SecretKey)
                .SetUserData(clientData.Username, clientData.Password)
                .Build();

            return this.HandleRequest<BaseReviewResult>(token => client.SendAsync(clientRequest, token).GetAwaiter().GetResult());
        }

        async Task<BaseReviewResult> IAsyncReviewApi.DeleteReviewAsync(Guid id)
        {
            if (id == default(Guid))
            {
                throw new ArgumentNullException(nameof(id));
            }
            var url = $"{reviewsUrl}/{id}/delete";

            var clientRequest = new ReviewsRequestBuilder()
                .Create(HttpMethod.Post, url)
                .SetApiKey(clientData.SecretKey)
                .SetUserData(clientData.Username, clientData.Password)
                .Build();

            return await this.HandleRequestAsync<BaseReviewResult>(token => this.client.SendAsync(clientRequest, token))
                .ConfigureAwait(false);
        }

        CreateOrUpdateReviewResult IReviewApi.CreateOrUpdateReview(CreateOrUpdateReviewRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // SetContent comes before Build because Build signs the serialized body, and content
            // added afterwards would be left out of the X-API-Key value.
            var clientRequest = new ReviewsRequestBuilder()
                .Create(HttpMethod.Post, reviewsUrl)
                .SetApiKey(clientData.SecretKey)
                .SetUserData(clientData.Username, clientData.Password)
                .SetContent(request)
                .Build();

            return this.HandleRequest<CreateOrUpdateReviewResult>(token => client.SendAsync(clientRequest, token).GetAwaiter().GetResult());
        }

        async Task<CreateOrUpdateReviewResult> IAsyncReviewApi.CreateOrUpdateReviewAsync(CreateOrUpdateReviewRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var clientRequest = new ReviewsRequestBuilder()
                .Create(HttpMethod.Post, reviewsUrl)
                .SetApiKey(clientData.SecretKey)
                .SetUserData(clientData.Username, clientData.Password)
                .SetContent(request)
                .Build();

            return await this.HandleRequestAsync<CreateOrUpdateReviewResult>(token => this.client.SendAsync(clientRequest, token))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Any TaskCanceledException becomes ReviewsApiRequestTimeoutException, whether it comes
        /// from this token or from the HttpClient's own timeout. Other exceptions thrown by the
        /// send itself arise outside the inner try and pass through unchanged.
        /// </summary>
        private async Task<T> HandleRequestAsync<T>(Func<CancellationToken, Task<HttpResponseMessage>> requestAction) where T : BaseReviewResult
        {
            try
            {
                // When the per-client Timeout is set, it overrides HttpClient.Timeout. Both the
                // token source and the response are disposed when the call ends.
                using (var cts = new CancellationTokenSource(clientData.Timeout ?? this.client.Timeout))
                using (var resp = await requestAction(cts.Token).ConfigureAwait(false))
                {
                    try
                    {
                        var result = await this.GetMaintenanceResponseAsync<T>(resp).ConfigureAwait(false);
                        if (result != null)
                        {
                            return result;
                        }

                        // This line is only reached for 2xx responses, since
                        // GetMaintenanceResponseAsync throws for every other status except 555.
                        return JsonConvert.DeserializeObject<T>(await resp.Content.ReadAsStringAsync().ConfigureAwait(false));
                    }
                    catch (HttpRequestException ex)
                    {
                        // This must run before the rethrow. For 409 it throws its own exception,
                        // so the bare throw below only runs for other statuses and keeps the
                        // original stack trace.
                        this.HandleHttpResponseError(ex, resp);

                        throw;
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                throw new ReviewsApiRequestTimeoutException("request timeout", ex);
            }
        }

        /// <summary>
        /// Blocking counterpart of HandleRequestAsync with the same timeout, maintenance and error
        /// handling. The delegate returns only after the send has completed.
        /// </summary>
        private T HandleRequest<T>(Func<CancellationToken, HttpResponseMessage> requestAction) where T : BaseReviewResult
        {
            try
            {
                using (var cts = new CancellationTokenSource(clientData.Timeout ?? this.client.Timeout))
                using (var resp = requestAction(cts.Token))
                {
                    try
                    {
                        var result = this.GetMaintenanceResponseAsync<T>(resp).ConfigureAwait(false).GetAwaiter().GetResult();
                        if (result != null)
                        {
                            return result;
                        }

                        return JsonConvert.DeserializeObject<T>(resp.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                    }
                    catch (HttpRequestException ex)
                    {
                        this.HandleHttpResponseError(ex, resp);

                        throw;
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                throw new ReviewsApiRequestTimeoutException("request timeout", ex);
            }
        }

        /// <summary>
        /// Only a 409 Conflict response is translated, into a requests-limit exception that wraps
        /// the original. For all other statuses the method returns and leaves the caller to
        /// rethrow.
        /// </summary>
        private void HandleHttpResponseError(Exception ex, HttpResponseMessage resp)
        {
            if (resp.StatusCode == HttpStatusCode.Conflict)
            {
                throw new ReviewsApiRequestsLimitReachedException("requests limit reached", ex);
            }
        }

        /// <summary>
        /// For status 555, returns a ServerMaintenance result carrying the response body as
        /// ErrorMessage. Any other status outside 200–299 throws HttpRequestException through
        /// EnsureSuccessStatusCode, and success returns null so the caller goes on to deserialize.
        /// </summary>
        private async Task<T> GetMaintenanceResponseAsync<T>(HttpResponseMessage httpResponse) where T : BaseReviewResult
        {
            if (httpResponse.StatusCode == (HttpStatusCode)MaintenanceStatusCode)
            {
                var userDataResult = new BaseReviewResult(ResultStatus.ServerMaintenance)
                {
                    ErrorMessage = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false)
                };

                return CastToResponseType<T>(userDataResult);
            }

            httpResponse.EnsureSuccessStatusCode();

            return null;
        }

        /// <summary>
        /// Wraps the base result in the requested subtype through its copy constructor, so a
        /// maintenance response still matches T. BaseReviewResult, the delete result, is returned
        /// as it is.
        /// </summary>
        private T CastToResponseType<T>(BaseReviewResult result) where T : BaseReviewResult
        {
            if (typeof(T) == typeof(GetReviewResult))
            {
                return new GetReviewResult(result) as T;
            }
            else if (typeof(T) == typeof(CreateOrUpdateReviewResult))
            {
                return new CreateOrUpdateReviewResult(result) as T;
            }
            else
            {
                return result as T;
            }
        }
    }
}
