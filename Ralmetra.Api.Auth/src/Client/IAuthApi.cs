/*
 * Declares the account operations: registration returns a RegisterResponse, and a password change
 * returns the bare HTTP status.
 */
using Ralmetra.Api.Auth.Model.Models;
using System.Net;
using System.Threading.Tasks;

namespace Ralmetra.Api.Auth.Client
{

    public interface IAuthApi
    {
        Task<RegisterResponse> Register(UserRequestModel user);
        Task<HttpStatusCode> UpdatePassword(UpdatePasswordModel model);
    }
}
