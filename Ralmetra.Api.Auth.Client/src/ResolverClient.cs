/*
 * Queries the v2 Resolver endpoint by user credentials, by country code or by server URL, each
 * tagged with the device OS. Each call checks its string arguments, sends through BaseClient and
 * throws on a non-success status. It then hands the body to ReadResponseAsync, which deserializes
 * it and stamps a TimeToLive taken from the Cache-Control header.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Ralmetra.Api.Auth.Interfaces;
using Ralmetra.Api.Auth.Model.Enums;
using Ralmetra.Api.Auth.Model.Models;
using Newtonsoft.Json;

namespace Ralmetra.Api.Auth.Client
{
    public class ResolverClient : BaseClient, IResolverApi
    {
        private const string Controller = "/v2/Resolver";
        protected string ControllerUrl => BaseUrl + Controller;

        public ResolverClient(string baseUrl) : base(baseUrl)
        {
        }

        /// <summary>
        /// A call with only a URL binds to the one-argument constructor. Passing null here also
        /// falls back to the shared client.
        /// </summary>
        public ResolverClient(string baseUrl, HttpClient client = null) : base(baseUrl, client)
        {
        }

        async Task<ResolverResponse> IResolverApi.ResolveUser(string loginOrEmail, string password,
            MobileOperatingSystem deviceOs)
        {
            // Empty strings throw ArgumentNullException as well as null ones, and the other
            // resolve methods follow the same rule.
            if (string.IsNullOrEmpty(loginOrEmail))
            {
                throw new ArgumentNullException(nameof(loginOrEmail));
            }
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException(nameof(password));
            }
            
            // Credentials go in a form-encoded body, and the enum is sent by its name.
            using (var response =
                await PostAsync($"{ControllerUrl}/User",
                    new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        {"loginOrEmail", loginOrEmail},
                        {"password", password},
                        {"deviceOs", deviceOs.ToString()}
                    })).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();

                return await ReadResponseAsync(response).ConfigureAwait(false);
            }
        }

        async Task<ResolverResponse> IResolverApi.ResolveCountry(string countryCode, MobileOperatingSystem deviceOs)
        {
            if (string.IsNullOrEmpty(countryCode))
            {
                throw new ArgumentNullException(nameof(countryCode));
            }
            
            // Interpolation writes deviceOs into the query string by its enum name.
            using (var response =
                await GetAsync($"{ControllerUrl}/ResolveCountry?countryCode={countryCode}&deviceOs={deviceOs}")
                    .ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();

                return await ReadResponseAsync(response).ConfigureAwait(false);
            }
        }

        async Task<ResolverResponse> IResolverApi.ResolveServer(string serverUrl, MobileOperatingSystem deviceOs)
        {
            if (string.IsNullOrEmpty(serverUrl))
            {
                throw new ArgumentNullException(nameof(serverUrl));
            }
            
            using (var response =
                await GetAsync($"{ControllerUrl}/ResolveServer?serverUrl={serverUrl}&deviceOs={deviceOs}")
                    .ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();

                return await ReadResponseAsync(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Deserializes the JSON body, then sets TimeToLive. When a Cache-Control header has
        /// neither no-cache nor no-store, max-age is used first, then s-maxage, then one hour.
        /// Otherwise TimeToLive is one hour. For example, max-age=300 gives five minutes, and a
        /// header holding only no-store gives one hour.
        /// </summary>
        private async Task<ResolverResponse> ReadResponseAsync(HttpResponseMessage resp)
        {
            var respObj = JsonConvert.DeserializeObject<ResolverResponse>(await resp.Content
                .ReadAsStringAsync()
                .ConfigureAwait(false));
            var defaultTimeToLive = TimeSpan.FromHours(1);
            var cacheControl = resp.Headers.CacheControl;
            if (cacheControl != null && !cacheControl.NoCache && !cacheControl.NoStore)
            {
                respObj.TimeToLive = cacheControl.MaxAge ?? cacheControl.SharedMaxAge ?? defaultTimeToLive;
            }
            else
            {
                respObj.TimeToLive = defaultTimeToLive;
            }
            return respObj;
        }
    }
}
