/*
 * A Xamarin.Essentials permission that asks Android for the runtime Bluetooth scan and connect
 * permissions together, so one check or request covers both.
 */
using System.Collections.Generic;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace Ralmetra.Droid.Native
{
    public class BluetoothPermission : BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
            => new List<(string androidPermission, bool isRuntime)>
            {
                (global::Android.Manifest.Permission.BluetoothScan, true), (global::Android.Manifest.Permission.BluetoothConnect, true)
            }.ToArray();
    }
}
