/*
 * Fetches available-format data for ebook and audio ids from an HTTP service, plus the linked
 * ebook for a single audio. Both list calls share one routine that counts the ids. Above a
 * configured limit, it posts them in chunks as JSON bodies. Otherwise, it sorts them and packs
 * them into as few GET query strings as fit under a URL length cap. Each batch yields one response
 * as soon as it completes, and a failed batch becomes a response carrying the exception message
 * rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Ralmetra.Core.Api3.AvailableFormats.Client
{
    public class AvailableFormatsClient : IAvailableFormatsClient
    {
        /// <summary>
        /// Applies to the whole URL: base, path and query string together.
        /// </summary>
        private const int MaxUrlLength = 2048;
        private readonly HttpClient http;
        private readonly AvailableFormatsClientOptions options;
        private readonly string formatsUrl;

        public AvailableFormatsClient(HttpClient client, AvailableFormatsClientOptions options)
        {
            http = client ?? throw new ArgumentNullException(nameof(http));
            this.options = options ?? throw new ArgumentNullException(nameof(options));

            // BaseUrl is concatenated as-is, so a trailing slash on it produces a double slash
            // before v1.
            formatsUrl = options.BaseUrl + "/v1/availableformats/";
        }

        /// <summary>
        /// Explicit interface implementation, so it can only be called through
        /// IAvailableFormatsClient.
        /// </summary>
        async IAsyncEnumerable<AvailableFormatsResponseDTO> IAvailableFormatsClient.GetEbooksAvailableFormats(IEnumerable<long> ids, SaleChannels saleChannel)
        {
            await foreach (AvailableFormatsResponseDTO response in GetAvailableFormatsAsync("ebook", ids, saleChannel))
                yield return response;
        }

        async IAsyncEnumerable<AvailableFormatsResponseDTO> IAvailableFormatsClient.GetAudiosAvailableFormats(IEnumerable<long> ids, string ebookFormat, SaleChannels saleChannel)
        {
            await foreach (AvailableFormatsResponseDTO response in GetAvailableFormatsAsync("audio", ids, saleChannel, ebookFormat))
                yield return response;
        }

        async Task<AvailableLinkedEbookResponseDTO> IAvailableFormatsClient.GetAvailableLinkedEbookAsync(long audioId)
        {
            // No catch here, unlike the list calls: a non-success status throws from
            // EnsureSuccessStatusCode to the caller.
            HttpResponseMessage response = await http.GetAsync($"{formatsUrl}audio/{audioId}/linked-ebook").ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<AvailableLinkedEbookResponseDTO>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }

        private async IAsyncEnumerable<AvailableFormatsResponseDTO> GetAvailableFormatsAsync(
            string action, IEnumerable<long> ids, SaleChannels saleChannel, string ebookFormat = null)
        {
            if (ids is null)
                throw new ArgumentException(nameof(ids));

            // The ids are enumerated again by Skip, Take and Count below, so a lazy sequence is
            // re-evaluated each time.
            int idsCount = ids.Count();
            // For example, with 250 ids and a GET limit of 100, three POSTs of 100, 100 and 50 ids
            // follow, if the POST limit is also 100.
            if (idsCount > options.HttpGetIdLimit)
            {
                for (int i = 0; i < idsCount;)
                {
                    IEnumerable<long> chunk = ids.Skip(i).Take(options.HttpPostBodyIdLimit);
                    yield return await MakePostRequestAsync(formatsUrl + action, chunk, ebookFormat, saleChannel);
                    // Advancing by the actual chunk size lets the final short chunk end the loop.
                    i += chunk.Count();
                }
            }
            else
            {
                foreach (string queryString in CreateBatchQueryString(ids, action, saleChannel, ebookFormat))
                    yield return await MakeGetRequestAsync(formatsUrl + action + queryString).ConfigureAwait(false);
            }
        }

        private async Task<AvailableFormatsResponseDTO> MakeGetRequestAsync(string url)
        {
            try
            {
                HttpResponseMessage response = await http.GetAsync(url).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<AvailableFormatsResponseDTO>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            catch (Exception ex)
            {
                // Callers must check Errors, since a failed batch still yields a response, with an
                // empty format list.
                return new(new List<AvailableFormatsDTO>()) { Errors = new[] { ex.Message } };
            }
        }

        private async Task<AvailableFormatsResponseDTO> MakePostRequestAsync(string url, IEnumerable<long> chunk, string ebookFormat, SaleChannels saleChannel)
        {
            try
            {
                // The request body carries the chunk, the optional ebook format and the sale
                // channel, serialized with Newtonsoft.
                StringContent stringContent = new(
                    JsonConvert.SerializeObject(
                        new AvailableFormatsRequest(
                            chunk.ToArray(),
                            ebookFormat,
                            saleChannel
                        )
                    ),
                    Encoding.UTF8,
                    "application/json"
                );

                HttpResponseMessage response = await http.PostAsync(url, stringContent).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<AvailableFormatsResponseDTO>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            catch (Exception ex)
            {
                return new(new List<AvailableFormatsDTO>()) { Errors = new[] { ex.Message } };
            }
        }

        private IEnumerable<string> CreateBatchQueryString(IEnumerable<long> ids, string action, SaleChannels saleChannel, string ebookFormat = null)
        {
            int endpointLength = (formatsUrl + action).Length;
            // The trailing ampersand lets the next parameter follow directly.
            string ebookParam = string.IsNullOrWhiteSpace(ebookFormat) ? string.Empty : $"ebookFormat={ebookFormat}&";
            // nameof gives the literal key saleChannel, and the enum is written by its name.
            string saleChannelParam = $"{nameof(saleChannel)}={saleChannel}&";
            StringBuilder url = new($"?{ebookParam}{saleChannelParam}ids=");

            // Ascending order makes batches cover contiguous id ranges, so responses follow sorted
            // order, not input order.
            foreach (long id in ids.OrderBy(x => x))
            {
                string idString = id.ToString();
                // The ebook parameter's length is subtracted from the cap even though url already
                // contains it, so batches with an ebook format get that many fewer characters.
                if (endpointLength + url.Length + idString.Length <= MaxUrlLength - ebookParam.Length)
                {
                    url.Append($"{idString},");
                }
                else
                {
                    // Drops the trailing comma before yielding, then starts a new query holding
                    // the id that did not fit.
                    yield return url.Remove(url.Length - 1, 1).ToString();
                    url = new($"?{ebookParam}{saleChannelParam}ids=");
                    url.Append($"{idString},");
                }
            }

            // With no ids, this removes the equals sign instead, and one GET is still sent.
            yield return url.Remove(url.Length - 1, 1).ToString();
        }
    }
}
