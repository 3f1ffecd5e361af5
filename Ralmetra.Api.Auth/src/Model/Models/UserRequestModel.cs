/*
 * Holds the registration input passed to Register. It carries a plain Password where User keeps
 * PasswordHash, PasswordSalt and PasswordHashMethod, and it has no Id, LoginSeed or dates.
 */
namespace Ralmetra.Api.Auth.Model.Models
{
    public class UserRequestModel
    {
        public string Login { get; set; }
        public string Email { get; set; }
        public string ContactEmail { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// This is a bool, so it is false unless the caller sets it.
        /// </summary>
        public bool IsActive { get; set; }
        public string RegistrationCountry { get; set; }
        public string Country { get; set; }
        public string StoreCountry { get; set; }
        public string Currency { get; set; }
        public string LanguageLocale { get; set; }
        public string UserDomain { get; set; }
    }
}
