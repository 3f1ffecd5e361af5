/*
 * Carries the login or e-mail, with the old and new passwords, for a password change.
 */
namespace Ralmetra.Api.Auth.Model.Models
{
    public class UpdatePasswordModel
    {
        public string LoginOrEmail { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
