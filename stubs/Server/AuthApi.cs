// Stand-in for the product's book service (stubs/Server): the auth v2 REST calls (/v2/Resolver,
// /v2/User, /v2/Auth) that Ralmetra.Api.Auth.Client's clients make. The command line's account is known (the resolver's sign-in
// also knows those registered through the core); registration here is closed.
using System;
using System.Collections.Specialized;
using System.Net;
using System.Web;
using Ralmetra.Api.Auth.Client;
using Ralmetra.Api.Auth.Model.Enums;
using Ralmetra.Api.Auth.Model.Models;

namespace StubServer
{
    public sealed partial class BookServer
    {
        private const string DefaultCountry = "PL";

        private bool HandleAuthApi(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            string method = request.HttpMethod;
            var query = request.QueryString;
            switch (path.ToLowerInvariant())
            {
                case "/v2/resolver/user" when method == "POST":
                    var form = HttpUtility.ParseQueryString(ReadBody(request));
                    if (!IsAccount(form["loginOrEmail"], form["password"]))
                    {
                        WriteText(response, (int)HttpStatusCode.Forbidden, "unknown login or password");
                        return true;
                    }

                    WriteJson(response, Resolve(DefaultCountry));
                    return true;
                case "/v2/resolver/resolvecountry" when method == "GET":
                    WriteJson(response, Resolve(query["countryCode"] ?? DefaultCountry));
                    return true;
                case "/v2/resolver/resolveserver" when method == "GET":
                    WriteJson(response, Resolve(DefaultCountry));
                    return true;
                case "/v2/user" when method == "GET":
                    WriteJson(response, FindUser(query));
                    return true;
                case "/v2/user/find" when method == "POST":
                    var credentials = HttpUtility.ParseQueryString(ReadBody(request));
                    WriteJson(response, credentials["loginOrEmail"] != _account
                        ? new UserApiResponse { Status = StatusCode.NotFound }
                        : credentials["password"] != _password
                            ? new UserApiResponse { Status = StatusCode.BadPassword }
                            : new UserApiResponse { Status = StatusCode.OK, User = AccountUser() });
                    return true;
                case "/v2/user" when method == "PUT" || method == "DELETE":
                    WriteJson(response, new UserApiResponse { Status = StatusCode.GeneralError, ErrorMessage = "the account cannot be changed" });
                    return true;
                case "/v2/auth" when method == "POST":
                    WriteJson(response, new RegisterResponse(RegisterStatus.UnknownError, "registration is closed"));
                    return true;
                case "/v2/auth" when method == "PUT":
                    response.StatusCode = (int)HttpStatusCode.Forbidden;
                    return true;
                default:
                    return false;
            }
        }

        private UserApiResponse FindUser(NameValueCollection query)
        {
            string email = query["email"];
            if (email != null)
            {
                // The email check answers whether the address is still free.
                return new UserApiResponse { Status = email == _account ? StatusCode.EmailNotUnique : StatusCode.OK };
            }

            return query["loginOrEmail"] == _account
                ? new UserApiResponse { Status = StatusCode.OK, User = AccountUser() }
                : new UserApiResponse { Status = StatusCode.NotFound };
        }

        private User AccountUser() => new User { Id = "1", Login = _account, Email = _account, IsActive = true, Country = DefaultCountry };

        private ResolverResponse Resolve(string country) => new ResolverResponse
        {
            BaseAddress = Address,
            CountryIsoCode = country,
            SyncHost = Address,
            MobileCatalogueHost = Address,
        };
    }
}
