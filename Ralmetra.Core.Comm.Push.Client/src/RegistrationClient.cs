/*
 * Posts push registration data as JSON to the service's "v1/register" endpoint through one shared
 * HttpClient, in both blocking and async forms. Both forms send their response through a single
 * mapping step. That step turns status 555 into a maintenance result carrying the response body,
 * throws for any other failure status, and otherwise reports success.
 */
using Ralmetra.Core.Comm.Push;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Ralmetra.Core.Comm.Push.Client
{
    public sealed class RegistrationClient : IPushRegistration, IDisposable
    {
        private const int MAINTENANCE_STATUS_CODE = 555;

        private readonly HttpClient client;

        public RegistrationClient(string serviceBaseUrl, HttpMessageHandler handler = null, TimeSpan? timeout = null)
        {
            if (string.IsNullOrWhiteSpace(serviceBaseUrl))
            {
                throw new ArgumentNullException(nameof(serviceBaseUrl));
            }

            // Zero or negative timeouts are rejected, while null falls back to one minute below.
            if (timeout.HasValue && timeout <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(timeout), timeout, "must be positive");
            }

            // The second argument is true only when the caller passes a handler, so that handler
            // is disposed together with the client.
            client = new HttpClient(handler ?? new HttpClientHandler(), handler != null)
            {
                BaseAddress = new Uri(serviceBaseUrl),
                Timeout = timeout ?? TimeSpan.FromMinutes(1),
            };
        }

        void IDisposable.Dispose() => client.Dispose();

        PushRegistrationResponse IPushRegistration.Register(PushRegistration data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var json = JsonConvert.SerializeObject(data);

            var content = new StringContent(json, Encoding.UTF8, "application/json");
            // Blocks on the async post, so failures from the send arrive wrapped in an
            // AggregateException.
            using (var response = client.PostAsync("v1/register", content).Result)
            {
                return GetResponse(response).GetAwaiter().GetResult();
            }
        }

        async Task<PushRegistrationResponse> IPushRegistration.RegisterAsync(PushRegistration data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var json = JsonConvert.SerializeObject(data);

            var content = new StringContent(json, Encoding.UTF8, "application/json");
            using (var response = await client.PostAsync("v1/register", content))
            {
                return await GetResponse(response);
            }
        }

        private async Task<PushRegistrationResponse> GetResponse(HttpResponseMessage httpResponse)
        {
            var isSuccess = httpResponse.IsSuccessStatusCode;

            var pushResponse = new PushRegistrationResponse(isSuccess);

            var statusCode = httpResponse.StatusCode;

            // Status 555 is not in the 2xx range, so it must be checked before
            // EnsureSuccessStatusCode, which would otherwise throw; IsSuccess stays false and the
            // body becomes Message.
            if (statusCode == (HttpStatusCode)MAINTENANCE_STATUS_CODE)
            {
                var message = await httpResponse.Content.ReadAsStringAsync();

                pushResponse.Message = message;
                pushResponse.IsMaintenance = true;
            }
            else
            {
                // Throws HttpRequestException for any other non-2xx status, so callers only
                // receive a response object for success or maintenance.
                httpResponse.EnsureSuccessStatusCode();
            }

            return pushResponse;
        }
    }
}
