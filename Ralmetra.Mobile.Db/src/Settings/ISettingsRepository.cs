using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings.Models;

namespace Ralmetra.Mobile.Db.Settings
{
    /// <summary>
    /// The stored settings records of one open realm.
    /// </summary>
    public interface ISettingsRepository : IRealmRepository
    {
        IAppConfig AppConfig { get; }

        IAccountSettings Account { get; }

        IAudioSettings Audio { get; }

        ICommonSettings Common { get; }

        IReaderSettings Reader { get; }

        IAccountInfo AccountInfo { get; }

        ISyncDates SyncDates { get; }
    }
}
