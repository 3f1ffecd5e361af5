/*
 * Builds one signed HttpRequestMessage per call through a fluent chain. Create must come first,
 * since every other step writes into its request. SetApiKey, SetUserData and any SetContent must
 * precede Build, which signs the URI, method, body, username and secret key into an X-API-Key
 * header.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;

namespace Ralmetra.Core.Api3.Reviews.Client
{
    internal class ReviewsRequestBuilder
    {
        private HttpRequestMessage request;
        private string secretKey;
        /// <summary>
        /// The username is kept separately because the signature needs it, while the password only
        /// goes into the Authorization header.
        /// </summary>
        private string username;

        public ReviewsRequestBuilder Create(HttpMethod method, string url)
        {
            this.request = new HttpRequestMessage(method, url);

            return this;
        }

        public ReviewsRequestBuilder SetApiKey(string secretKey)
        {
            this.secretKey = secretKey;

            return this;
        }

        public ReviewsRequestBuilder SetUserData(string username, string password)
        {
            this.username = username;
            // This is the standard Basic scheme: user "a" with password "b" gives Basic followed
            // by the Base64 of the UTF-8 bytes of "a:b".
            var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            this.request.Headers.Add("Authorization", "Basic " + encoded);

            return this;
        }

        public HttpRequestMessage Build()
        {
            var hmac = this.ComputeHMAC();
            this.request.Headers.Add("X-API-Key", hmac);

            return this.request;
        }

        private string ComputeHMAC()
        {
            var uri = this.request.RequestUri.AbsoluteUri;
            var method = this.request.Method.Method;
            byte[] content = null;

            if (this.request.Content != null)
            {
                // The body is read synchronously. GET and delete requests carry no content, so
                // null is passed to the signer.
                content = this.request.Content.ReadAsByteArrayAsync().GetAwaiter()
                    .GetResult();
            }

            return HMACApiKey.ComputeHMAC(uri, method, content, this.username, this.secretKey);
        }

        public ReviewsRequestBuilder SetContent<T>(T content)
        {
            var jsonContent = JsonConvert.SerializeObject(content);
            this.request.Content = new StringContent(jsonContent, Encoding.UTF8, "application/json");

            return this;
        }
    }
}
