/*
 * Holds the server name and ISO country code returned by country resolution, with value equality
 * on both fields. EmptySettings is what resolvers return when nothing should change.
 */
namespace Ralmetra.Mobile.I18n
{
    public class CountrySettings
    {
        public static readonly CountrySettings EmptySettings = new CountrySettings(string.Empty, string.Empty); 

        public CountrySettings(string serverName, string country)
        {
            ServerName = serverName;
            Country = country;
        }

        public string ServerName { get; }

        public string Country { get; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var settings = obj as CountrySettings;

            if (settings == null)
            {
                return false;
            }

            return ServerName == settings.ServerName && Country == settings.Country;
        }

        public override int GetHashCode()
        {
            // XORs both hashes, which stays consistent with Equals: equal settings always hash
            // equal.
            return ServerName.GetHashCode() ^ Country.GetHashCode();
        }
    }
}
