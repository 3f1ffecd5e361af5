/*
 * Checks or requests Bluetooth permission, each returning an observable of MAUI's
 * PermissionStatus.
 */
using Microsoft.Maui.ApplicationModel;

namespace Ralmetra.MainMenu.Settings
{
    public interface IBluetoothPermissionService
    {
        IObservable<PermissionStatus> CheckStatus();

        IObservable<PermissionStatus> RequestPermission();
    }
}
