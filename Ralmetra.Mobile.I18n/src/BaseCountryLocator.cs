/*
 * Supplies the shared plumbing for country locators: a replay subject that broadcasts country
 * changes, and default detection that yields nothing. DetectDeviceCountry returns Unknown and
 * DetectCountry returns an empty stream unless a subclass overrides them. WillResolveCoutry relies
 * on DetectDeviceCountry.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Mobile.I18n
{
    /// <summary>
    /// Base class for most ICountryLocators
    /// Provide base members and methods for all country locators
    /// However base class does not provide locating service - please use one of derived classes
    /// </summary>
    public abstract class BaseCountryLocator : ICountryLocator
    {
        protected const int MCCAustria = 232;
        protected const int MCCGermany = 262;
        protected const int MCCPoland = 260;
        protected const int MCCSwitzerland = 228;

        protected string Tag => GetType().ToString();

        private readonly ISubject<Country> _countryChangeSubject;

        protected BaseCountryLocator()
        {
            // A replay buffer of one means that a new subscriber to ObserveCountryChange at once
            // receives the most recently notified country, then any later ones.
            _countryChangeSubject = new ReplaySubject<Country>(1);
        }
        
        public virtual Country DetectDeviceCountry()
        {
            return Country.Unknown;
        }

        public void NotifyCountryChange(Country country)
        {
            _countryChangeSubject.OnNext(country);
        }

        public virtual void ChangeCountryAndNotify(CountrySettings countrySettings)
        {
            // An empty ISO code, or one missing from the map, is published as Unknown.
            NotifyCountryChange(CountryConvert.FromISOCode(countrySettings.Country));
        }

        public IObservable<Country> ObserveCountryChange()
        {
            // AsObservable hides the subject, so callers cannot push values into it.
            return _countryChangeSubject.AsObservable();
        }

        public virtual IObservable<Country> DetectCountry()
        {
            return Observable.Empty<Country>();
        }

        public bool WillResolveCoutry()
        {
            Country country = DetectDeviceCountry();
            return country != Country.Unknown;
        }
    }
}
