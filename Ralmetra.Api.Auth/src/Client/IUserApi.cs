/*
 * Declares user lookup, update, deletion and e-mail uniqueness checks. Every method reports
 * through UserApiResponse, and FindUser exists both with and without a password.
 */
using System.Threading.Tasks;
using Ralmetra.Api.Auth.Model.Models;

namespace Ralmetra.Api.Auth.Client
{
    public interface IUserApi
    {
        Task<UserApiResponse> DeleteUser(string login, string email);
	    Task<UserApiResponse> FindUser(string loginOrEmail, string password);
	    Task<UserApiResponse> FindUser(string loginOrEmail);
        Task<UserApiResponse> UpdateUser(UpdateUserModel model);
        Task<UserApiResponse> IsEmailUnique(string email);
    }
}
