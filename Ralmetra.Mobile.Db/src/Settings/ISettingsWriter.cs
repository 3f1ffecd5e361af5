using System;
using Ralmetra.Mobile.Db.Settings.Models;

namespace Ralmetra.Mobile.Db.Settings
{
    /// <summary>
    /// Runs an action on a stored settings record while its realm is open.
    /// </summary>
    public interface ISettingsWriter
    {
        void WriteSettings(Action<IAppConfig> action);

        void WriteSettings(Action<IAccountSettings> action);

        void WriteSettings(Action<IReaderSettings> action);

        void WriteSettings(Action<ISyncDates> action);
    }
}
