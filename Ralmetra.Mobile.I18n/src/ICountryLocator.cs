using System;

namespace Ralmetra.Mobile.I18n
{
    /// <summary>
    /// Detects country
    /// </summary>
    public interface ICountryLocator
    {
        /// <summary>
        /// Detect country based on device info
        /// </summary>
        /// <returns>Country based on device information</returns>
        /// <remarks>Synchronous</remarks>
        Country DetectDeviceCountry();

        /// <summary>
        /// Notify locator that user decided choose other country
        /// Such notification should be used when the server gives unsupported country
        /// </summary>
        /// <param name="country">Country which user chose</param>
        void NotifyCountryChange(Country country);


        /// <summary>
        /// Converts the ISO code in the settings and notifies as NotifyCountryChange does. In the
        /// base class, unmapped codes are notified as Unknown.
        /// </summary>
        void ChangeCountryAndNotify(CountrySettings countrySettings);


        /// <summary>
        /// Subscribes to change notifications 
        /// Does not call whenever user changes country - server status is resolved after user chooses country
        /// </summary>
        /// <returns>OnNext only when country change in detection presumably looked like</returns>
        IObservable<Country> ObserveCountryChange();

        /// <summary>
        /// The resolver's first step. An Unknown emission makes it ask the user to choose.
        /// </summary>
        IObservable<Country> DetectCountry(); 

        /// <summary>
        /// Implementation decides whether device information will determine country
        /// </summary>
        /// <returns>true if there is enough information to resolve country</returns>
        bool WillResolveCoutry(); 
    }
}
