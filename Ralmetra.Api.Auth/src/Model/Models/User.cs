/*
 * Holds an account record with identity, hashed password data, countries, dates and locale
 * settings. The copy constructor clones another user except for its Id, and it resets LoginSeed.
 */
using System;

namespace Ralmetra.Api.Auth.Model.Models
{
    public class User
    {
        /// <summary>
        /// This field is public and not readonly, so reassigning it changes the seed that every
        /// later copy receives.
        /// </summary>
        public static string LoginSeedDefault = "0";

        public User()
        {
        }

        /// <summary>
        /// This throws NullReferenceException on a null argument, and the hash and salt arrays are
        /// shared with the source, not duplicated.
        /// </summary>
        public User(User user)
        {
            Login = user.Login;
            Email = user.Email;
            ContactEmail = user.ContactEmail;
            FirstName = user.FirstName;
            LastName = user.LastName;
            PasswordHash = user.PasswordHash;
            PasswordSalt = user.PasswordSalt;
            PasswordHashMethod = user.PasswordHashMethod;
            IsActive = user.IsActive;
            RegistrationCountry = user.RegistrationCountry;
            Country = user.Country;
            StoreCountry = user.StoreCountry;
            RegisterDate = user.RegisterDate;
            UpdateDate = user.UpdateDate;
            Currency = user.Currency;
            LanguageLocale = user.LanguageLocale;
            UserDomain = user.UserDomain;
            // LoginSeed is reset rather than copied, so a source whose seed is 5 yields a copy
            // whose seed is "0".
            LoginSeed = LoginSeedDefault;
        }


        /// <summary>
        /// Both constructors leave Id null; the copy constructor never sets it.
        /// </summary>
        public string Id { get; set; }
        public string Login { get; set; }
        public string LoginSeed { get; set; }
        public string Email { get; set; }
        public string ContactEmail { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public byte[] PasswordHash { get; set; }
        public byte[] PasswordSalt { get; set; }
        public string PasswordHashMethod { get; set; }
        public bool IsActive { get; set; }
        public string RegistrationCountry { get; set; }
        public string Country{ get; set; }
        public string StoreCountry { get; set; }
        public DateTimeOffset RegisterDate { get; set; }
        public DateTimeOffset UpdateDate { get; set; }
        public string Currency { get; set; }
        public string LanguageLocale { get; set; }
        public string UserDomain { get; set; }
    }
}
