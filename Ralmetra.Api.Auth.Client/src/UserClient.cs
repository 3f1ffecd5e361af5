/*
 * Wraps the user endpoints of an HTTP API behind IUserApi, whose methods are implemented
 * explicitly and so are callable only through that interface. Each method checks its arguments,
 * builds a URL under ControllerUrl, sends the request through the BaseClient helpers, throws
 * HttpRequestException on a non-success status and deserializes the JSON body into a
 * UserApiResponse.
 */
using Ralmetra.Api.Auth.Model.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Ralmetra.Api.Auth.Client
{
	public class UserClient : BaseClient, IUserApi
	{
		/// <summary>
		/// Built on every access from BaseUrl and the "/v2/User" path.
		/// </summary>
		protected string ControllerUrl => BaseUrl + Controller;
		private string Controller = "/v2/User";

		public UserClient(string baseUrl) : base(baseUrl.EndsWith("/User") ? baseUrl.Substring(0, baseUrl.Length - "/User".Length) : baseUrl)
		{ }

		async Task<UserApiResponse> IUserApi.FindUser(string loginOrEmail)
		{
			if (string.IsNullOrEmpty(loginOrEmail))
				throw new ArgumentNullException(nameof(loginOrEmail));

			using (var response = await GetAsync($"{ControllerUrl}?loginOrEmail={Uri.EscapeDataString(loginOrEmail)}"))
			{
				response.EnsureSuccessStatusCode();
				return JsonConvert.DeserializeObject<UserApiResponse>(response.Content.ReadAsStringAsync().Result);
			}
		}

		async Task<UserApiResponse> IUserApi.FindUser(string loginOrEmail, string password)
		{
			if (string.IsNullOrEmpty(loginOrEmail))
				throw new ArgumentNullException(nameof(loginOrEmail));

			if (string.IsNullOrEmpty(password))
				throw new ArgumentNullException(nameof(password));

			var urlAddress = ControllerUrl + "/Find";

			// Field names come from nameof, so renaming either parameter changes the form keys the
			// server receives.
			var body = new Dictionary<string, string>
			{
				{ nameof(loginOrEmail), loginOrEmail },
				{ nameof(password), password }
			};

			using (var response = await PostAsync(urlAddress, new FormUrlEncodedContent(body)))
			{
				response.EnsureSuccessStatusCode();

				var userApiResponseJson = await response.Content.ReadAsStringAsync();
				// An empty success body yields null rather than a deserialized object.
				if (string.IsNullOrEmpty(userApiResponseJson))
					return null;

				return JsonConvert.DeserializeObject<UserApiResponse>(userApiResponseJson);
			}
		}

		async Task<UserApiResponse> IUserApi.UpdateUser(UpdateUserModel model)
		{
			if (model == null)
				throw new ArgumentNullException(nameof(model));

			// The model travels as a UTF-8 JSON body.
			var httpContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

			using (var response = await PutAsync(ControllerUrl, httpContent))
			{
				response.EnsureSuccessStatusCode();
				return JsonConvert.DeserializeObject<UserApiResponse>(response.Content.ReadAsStringAsync().Result);
			}
		}

		async Task<UserApiResponse> IUserApi.IsEmailUnique(string email)
		{
			if (string.IsNullOrEmpty(email))
				throw new ArgumentNullException(nameof(email));

			using (var response = await GetAsync($"{ControllerUrl}?email={Uri.EscapeDataString(email)}"))
			{
				response.EnsureSuccessStatusCode();
				return JsonConvert.DeserializeObject<UserApiResponse>(response.Content.ReadAsStringAsync().Result);
			}
		}

		async Task<UserApiResponse> IUserApi.DeleteUser(string login, string email)
		{
			// Only one of login and email is needed; a missing one is sent as an empty query
			// value.
			if (string.IsNullOrEmpty(login) && string.IsNullOrEmpty(email))
				throw new ArgumentException("either login or email must be provided");

			using (var response = await DeleteAsync($"{ControllerUrl}?login={Uri.EscapeDataString(login ?? string.Empty)}&email={Uri.EscapeDataString(email ?? string.Empty)}"))
			{
				response.EnsureSuccessStatusCode();
				return JsonConvert.DeserializeObject<UserApiResponse>(response.Content.ReadAsStringAsync().Result);
			}
		}
	}
}
