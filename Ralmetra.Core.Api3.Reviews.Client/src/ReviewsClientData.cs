/*
 * Holds the immutable settings and credentials that ReviewsClient uses for its URL, Basic
 * authorization, request signing and timeout. All of them are validated once, here, at
 * construction.
 */
using System;

namespace Ralmetra.Core.Api3.Reviews.Client
{
    public class ReviewsClientData
    {
        public string Password { get; }
        public string Username { get; }
        public string SecretKey { get; }
        public string BaseUrl { get; }
        /// <summary>
        /// A null value means ReviewsClient falls back to its HttpClient's Timeout.
        /// </summary>
        public TimeSpan? Timeout { get; }

        public ReviewsClientData(string baseUrl, string secretKey, string username, string password, TimeSpan? timeout = null)
        {
            if (baseUrl == null)
            {
                throw new ArgumentNullException(nameof(baseUrl));
            }
            // Only absolute URIs pass, so a relative base such as "reviews" is rejected here
            // rather than when a request is first built.
            if (!Uri.TryCreate(baseUrl, UriKind.Absolute, out _))
            {
                throw new ArgumentOutOfRangeException(nameof(baseUrl), baseUrl, "not a valid url");
            }
            // Empty strings count as missing for all three credentials, and both null and empty
            // raise ArgumentNullException.
            if (string.IsNullOrEmpty(secretKey))
            {
                throw new ArgumentNullException(nameof(secretKey));
            }
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException(nameof(username));
            }
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException(nameof(password));
            }

            BaseUrl = baseUrl;
            SecretKey = secretKey;
            Username = username;
            Password = password;
            Timeout = timeout;
        }
    }
}
