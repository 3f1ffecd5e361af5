using System.Threading.Tasks;
using Ralmetra.Handlers;
using Xamarin.Essentials;

namespace Ralmetra.Droid.Native
{
    /// <summary>
    /// Android's storage permission for opening a shared file: checked, and asked for when it is not
    /// held; the app's system settings page where the user grants it after refusing.
    /// </summary>
    public class DroidPermissionHandler : IPermissionHandler
    {
        public async Task<bool> CheckStoragePermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.StorageRead>();
            }

            return status == PermissionStatus.Granted;
        }

        public void OpenAppSettings() => AppInfo.ShowSettingsUI();
    }
}
