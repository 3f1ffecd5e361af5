using System.Collections.Generic;

namespace Ralmetra.Mobile.I18n
{
    using System;

    /// <summary>
    /// Provides ui service for Country choosing
    /// </summary>
    public interface ICountryChooseDialogService
    {
        /// <summary>
        /// The resolver throttles this stream, so it may emit several times.
        /// </summary>
        IObservable<Country> SelectCountry(IEnumerable<Country> source);
    }
}
