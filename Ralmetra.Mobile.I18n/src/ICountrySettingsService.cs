/*
 * Asynchronous lookups of server country settings, either for login credentials or for a chosen
 * country.
 */
using System.Threading.Tasks;

namespace Ralmetra.Mobile.I18n
{
    public interface ICountrySettingsService
    {
        Task<CountrySettings> ResolveCountrySettingsByUser(string userName, string password);
        Task<CountrySettings> ResolveCountrySettings(Country selectedCountry);
    }
}
