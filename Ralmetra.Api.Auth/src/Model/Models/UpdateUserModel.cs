/*
 * Wraps a User for an update; OldEmail stays null unless the two-argument constructor or the
 * setter supplies it.
 */
namespace Ralmetra.Api.Auth.Model.Models
{
    public class UpdateUserModel
    {
        public UpdateUserModel()
        {
        }

        public UpdateUserModel(User user)
        {
            User = user;
        }

        public UpdateUserModel(User user, string oldEmail)
        {
            User = user;
            OldEmail = oldEmail;
        }

        public User User { get; set; }
        public string OldEmail { get; set; }
    }
}
