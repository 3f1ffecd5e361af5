using System;
using Ralmetra.Mobile.Db.Settings.Models;

namespace Ralmetra.Mobile.Db.Settings
{
    /// <summary>
    /// Reads one value out of a stored settings record; the realm is open only while the selector
    /// runs, so the selector must copy out plain data.
    /// </summary>
    public interface ISettingsReader
    {
        T GetSettings<T>(Func<IAppConfig, T> selector);

        T GetSettings<T>(Func<IAccountSettings, T> selector);

        T GetSettings<T>(Func<IReaderSettings, T> selector);

        T GetSettings<T>(Func<IAudioSettings, T> selector);

        T GetSettings<T>(Func<ISyncDates, T> selector);
    }
}
