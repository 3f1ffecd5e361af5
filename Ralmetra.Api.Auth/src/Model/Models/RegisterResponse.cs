/*
 * Holds a registration outcome. The constructor requires a status and leaves ErrorMessage null
 * unless one is given, and both stay settable afterwards.
 */
using Ralmetra.Api.Auth.Model.Enums;

namespace Ralmetra.Api.Auth.Model.Models
{
    public class RegisterResponse
    {
        public RegisterResponse(RegisterStatus status, string errorMessage = null)
        {
            Status = status;
            ErrorMessage = errorMessage;
        }

        public RegisterStatus Status { get; set; }
        public string ErrorMessage { get; set; }
    }
}
