/*
 * Exposes the connected Bluetooth device info both as a stream and as a current value, each as an
 * Option.
 */
using System;
using Optional;
namespace Ralmetra.Player
{
    public interface IBluetoothConnectionService
    {
        IObservable<Option<BluetoothConnectedDeviceInfo>> ConnectionStream { get; }

        Option<BluetoothConnectedDeviceInfo> GetConnectedDeviceInfo();
    }
}
