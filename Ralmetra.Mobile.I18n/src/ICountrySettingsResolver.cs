/*
 * Contract for obtaining server country settings by detection, by login credentials, or by an
 * explicit change from the user.
 */
using System;

namespace Ralmetra.Mobile.I18n
{
    public interface ICountrySettingsResolver
    {
        IObservable<CountrySettings> Resolve(string currentCountry);
        IObservable<CountrySettings> ResolveByUser(string currentCountry, string userName, string password);
        IObservable<CountrySettings> ChangeCountry(string currentCountry); 
    }
}
