/*
 * Checks and normalizes the client's base address once, at construction, and holds two settable
 * id-count limits, 10 and 200 by default.
 */
using System;

namespace Ralmetra.Core.Api3.AvailableFormats.Client
{
    public class AvailableFormatsClientOptions
    {
        public AvailableFormatsClientOptions(string baseUrl)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                throw new ArgumentNullException(nameof(baseUrl));
            }

            // Relative addresses fail here.
            if (!Uri.TryCreate(baseUrl, UriKind.Absolute, out _))
            {
                throw new ArgumentOutOfRangeException(nameof(baseUrl), baseUrl, "not a valid url");
            }

            // Every trailing slash is trimmed, so a value ending "/api//" is stored ending "/api".
            BaseUrl = baseUrl.TrimEnd('/');
        }

        public string BaseUrl { get; }

        public int HttpGetIdLimit { get; set; } = 10;
        public int HttpPostBodyIdLimit { get; set; } = 200;
    }
}
