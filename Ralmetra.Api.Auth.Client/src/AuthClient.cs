/*
 * Sends account requests to the v2 Auth endpoint as JSON: registration by POST and password change
 * by PUT. Both build their URL from ControllerUrl and send through BaseClient's helpers, so the
 * instance's credentials and default headers apply to them.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Ralmetra.Api.Auth.Interfaces;
using Ralmetra.Api.Auth.Model.Enums;
using Ralmetra.Api.Auth.Model.Models;
using Newtonsoft.Json;

namespace Ralmetra.Api.Auth.Client
{
    public class AuthClient : BaseClient, IAuthApi
    {
        private const string Controller = "/v2/Auth";
        protected string ControllerUrl => BaseUrl + Controller;

        /// <summary>
        /// A base URL ending in /Auth is trimmed so the segment is not repeated: x/Auth becomes x,
        /// and ControllerUrl then becomes x/v2/Auth.
        /// </summary>
        public AuthClient(string baseUrl) : base(baseUrl.EndsWith("/Auth") ? 
            baseUrl.Substring(0, baseUrl.Length - "/Auth".Length) : baseUrl)
        {
        }

        async Task<RegisterResponse> IAuthApi.Register(UserRequestModel user)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // A null user throws before this block. Past this point any failure, including a
            // non-success status raised by EnsureSuccessStatusCode, is returned as an UnknownError
            // response carrying the exception message rather than thrown.
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(user), System.Text.Encoding.UTF8,
                    "application/json");

                using (var resp = await PostAsync(ControllerUrl, content))
                {
                    resp.EnsureSuccessStatusCode();
                    return JsonConvert.DeserializeObject<RegisterResponse>(resp.Content.ReadAsStringAsync().Result);
                }
            }
            catch (Exception ex)
            {
                return new RegisterResponse(RegisterStatus.UnknownError, ex.Message);
            }
           
        }

        async Task<HttpStatusCode> IAuthApi.UpdatePassword(UpdatePasswordModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            var content = new StringContent(JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

            // Unlike Register, a failed status comes back as the return value rather than an
            // exception, and send errors reach the caller.
            using (var resp = await PutAsync(ControllerUrl, content))
            {
                return resp.StatusCode;
            }
        }
    }
}
