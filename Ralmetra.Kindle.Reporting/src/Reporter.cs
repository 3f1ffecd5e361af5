/*
 * Sends usage hits to an analytics collect address. Both public tracking methods pass their own
 * hit type to one shared private method. That method checks the static ClientId, category and
 * action, builds a query string of measurement fields and posts it through one shared HttpClient.
 * Failures, including an unset ClientId, are logged rather than thrown, so ClientId must be
 * assigned first or every hit is dropped with an error log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Ralmetra.Kindle.Resources;
using Ralmetra.Kindle.Utils.Client.Extensions;

namespace Ralmetra.Kindle.Reporting
{
    public static class Reporter
    {
        /// <summary>
        /// Member names are lowercase because the value's ToString() becomes the "t" field; the @
        /// lets the keyword event be used as a name.
        /// </summary>
        private enum HitType
        {
            @event,
            screenview
        }

        /// <summary>
        /// One client serves every call, so connections are reused across hits.
        /// </summary>
        private static readonly HttpClient AnalyticsClient = new HttpClient();
        private const string Tag = "Reporter";

        public const string GoogleApiId = "UA-00000000-0";

        /// <summary>
        /// Setting: the address hits are posted to (environment variable RALMETRA_KINDLE_ANALYTICS),
        /// else the analytics service's collect address.
        /// </summary>
        private static string CollectUrl => Environment.GetEnvironmentVariable("RALMETRA_KINDLE_ANALYTICS") ?? "http://www.google-analytics.com/collect";
        public static string ClientId { get; set; }

        public static Task TrackEvent(string category, string action, string label, int? value = null)
        {
            return TrackAsync(HitType.@event, category, action, label, value);
        }

        public static Task TrackScreenView(string category, string action, string label, int? value = null)
        {
            return TrackAsync(HitType.screenview, category, action, label, value);
        }

        private static async Task TrackAsync(HitType type, string category, string action, string label, int? value = null)
        {
            try
            {
                // This check sits inside the try, so a missing ClientId is only logged and never
                // reaches the caller.
                if (ClientId == null)
                {
                    throw new ArgumentException("ClientId must be set");
                }

                if (string.IsNullOrEmpty(category))
                {
                    throw new ArgumentNullException(nameof(category));
                }

                if (string.IsNullOrEmpty(action))
                {
                    throw new ArgumentNullException(nameof(action));
                }

                // The OS version string is sent as the user agent field.
                string userAgent = Environment.OSVersion.ToString();

                Dictionary<string, string> data = new Dictionary<string, string>
                {
                    {"v", "1"},
                    {"tid", GoogleApiId},
                    {"an", AppResources.RalmetraKindleAppName},
                    {"av", AppResources.Version},
                    {"ua", userAgent},
                    {"cd", action},
                    {"cid", ClientId},
                    {"t", type.ToString()},
                    {"ec", category},
                    {"ea", action},
                };
                // Label and value are optional and are left out rather than sent empty.
                if (!string.IsNullOrEmpty(label))
                {
                    data.Add("el", label);
                }
                if (value.HasValue)
                {
                    data.Add("ev", value.ToString());
                }

                // Each pair is appended as "&key=escapedValue" and the leading '&' is then
                // trimmed, e.g. v=1 then tid=X gives "v=1&tid=X"; only values are escaped, not
                // keys.
                string queryParams = data.Aggregate("", (query, next) => string.Format("{0}&{1}={2}", query, next.Key, Uri.EscapeDataString(next.Value))).Trim('&');
                var content = new StringContent("");
                // The fields travel in the URL query, and the empty StringContent is just the POST
                // body.
                using (var result = await AnalyticsClient.PostAsync(CollectUrl + "?" + queryParams, content))
                {
                    // Only status 200 counts as success; any other status is logged together with
                    // the response body if it can be read.
                    if (result.StatusCode != HttpStatusCode.OK)
                    {
                        string details = null;
                        if (result.Content != null)
                        {
                            // Reading the body is best effort, so a failure here still lets the
                            // status warning be logged.
                            try
                            {
                                details = await result.Content.ReadAsStringAsync();
                            }
                            catch
                            {
                                // ignore
                            }
                        }
                        Tag.LogWarning($"GoogleAnalytics status is {result.StatusCode}, content={details}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches argument checks and network errors alike, so the returned task never
                // faults.
                Tag.LogError("GoogleAnalytics error", ex);
            }
        }
    }
}
