using Optional;

namespace Ralmetra.Mobile.Common.App
{
    /// <summary>
    /// What the app keeps about itself between runs: the version it last ran as, the OS version
    /// last sent to the server and whether the notification permission was asked for.
    /// </summary>
    public interface IAppInfoStorage
    {
        void StoreCurrentAppVersion();

        Option<int> AppLastVersion();

        bool IsAppUpdated();

        void SetLastSentOsVersion(string version);

        bool WasPostNotificationsPermissionChecked { get; }

        void SetWasPostNotificationsPermissionChecked();
    }
}
