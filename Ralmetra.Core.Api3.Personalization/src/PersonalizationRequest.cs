/*
 * Carries a user's login, optional password and image preferences for a personalization call; only
 * the image width (as "img") and the e-ink flag are serialized, while the credentials are kept out
 * of the data contract.
 */
using System;
using System.Runtime.Serialization;

namespace Ralmetra.Core.Api3.Personalization
{
    [DataContract]
    public sealed class PersonalizationRequest
    {
        public const int DefaultImageWidth = 240;

        [IgnoreDataMember]
        public string Login { get; private set; }

        [IgnoreDataMember]
        public string Password { get; private set; }

        /// <summary>
        /// Defaults to 240 and is written under the short key "img"; the property setter rejects
        /// negative widths, so zero is allowed.
        /// </summary>
        [DataMember(Name = "img")]
        private int preferredImageWidth = DefaultImageWidth;
        public int PreferredImageWidth
        {
            get
            {
                return preferredImageWidth;
            }

            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "must not be negative");
                }

                preferredImageWidth = value;
            }
        }

        [DataMember]
        public bool EinkImage { get; set; }

        public PersonalizationRequest(string login)
        {
            // Null, empty or whitespace-only logins all throw ArgumentNullException rather than
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(login))
            {
                throw new ArgumentNullException("login");
            }

            this.Login = login;
        }

        public PersonalizationRequest(string login, string password)
        {
            if (string.IsNullOrWhiteSpace(login))
            {
                throw new ArgumentNullException("login");
            }

            // Both credentials must be non-blank here; the one-argument constructor leaves
            // Password null.
            if (string.IsNullOrWhiteSpace(password))
            {
                throw new ArgumentNullException("password");
            }

            this.Login = login;
            this.Password = password;
        }
    }
}
