/*
 * Wraps a user result, its StatusCode and an error message; OK is the enum's first member, so an
 * unset Status reads as OK.
 */
using Ralmetra.Api.Auth.Model.Models;

namespace Ralmetra.Api.Auth.Client
{
    public class UserApiResponse
    {
        public User User { get; set; }
        public StatusCode Status { get; set; }
        public string ErrorMessage { get; set; }
    }

    public enum StatusCode
    {
        OK,
        GeneralError,
        NotFound,
        BadPassword,
        EmailNotUnique
    }
}
