/*
 * Looks up the Bluetooth device that is currently connected, for the shared
 * `BluetoothConnectionService` base. On platforms that need a runtime Bluetooth permission, it
 * reports no device unless that permission is granted. Otherwise it takes the first bonded device
 * of the default adapter that reports itself as connected.
 */
using System;
using System.Reactive.Linq;
using Android.Bluetooth;
using Ralmetra.Droid.Extensions;
using Ralmetra.MainMenu.Settings;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Player;
using Optional;
using Optional.Collections;
using Xamarin.Essentials;
using PermissionStatus = Microsoft.Maui.ApplicationModel.PermissionStatus;

namespace Ralmetra.Droid.Player
{
    public class DroidBluetoothConnectionService : BluetoothConnectionService
    {
        readonly IPlatformInfo _platformInfo;
        readonly IBluetoothPermissionService _bluetoothPermissionService;

        public DroidBluetoothConnectionService(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }
            _platformInfo = container.Resolve<IPlatformInfo>();
            _bluetoothPermissionService = container.Resolve<IBluetoothPermissionService>();
        }

        public override Option<BluetoothConnectedDeviceInfo> GetConnectedDeviceInfo()
        {
            // Blocks the calling thread on the asynchronous permission check, so callers wait
            // until the status is known.
            if (_platformInfo.RequiresBluetoothPermission && _bluetoothPermissionService.CheckStatus().GetAwaiter().GetResult() != PermissionStatus.Granted)
            {
                return Option.None<BluetoothConnectedDeviceInfo>();
            }
            // Each step can yield None: there is no default adapter, the bonded set is null, or no
            // bonded device is connected. The first None ends the chain. When several are
            // connected, only the first one in enumeration order is reported.
            return BluetoothAdapter.DefaultAdapter.SomeNotNull()
                .FlatMap(adapter => adapter.BondedDevices.SomeNotNull())
                .FlatMap(devices => devices.FirstOrNone(d => d.IsConnected()))
                .Map(device => new BluetoothConnectedDeviceInfo(device.Name, device.Address, device.GetKind(), device.IsCarAudio()));
        }
    }
}
