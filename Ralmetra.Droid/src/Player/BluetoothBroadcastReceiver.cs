/*
 * Turns Android Bluetooth broadcasts into calls on the connection controller resolved from the
 * container at construction. Bluetooth being switched off and ACL links dropping both report
 * `Disconnected`, while ACL links being made report `Connected` with the device's name, address,
 * kind and car-audio flag.
 */
using System;
using Android.Bluetooth;
using Android.Content;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Player;
using Optional;

namespace Ralmetra.Droid.Player
{
    public class BluetoothBroadcastReceiver : BroadcastReceiver
    {
        readonly IBluetoothConnectionController _controller;

        /// <summary>
        /// Gives None when the intent carries no device extra, so the per-device branch of
        /// `OnReceive` runs only for intents naming a device.
        /// </summary>
        private static Option<BluetoothDevice> GetBluetoothDevice(Intent intent)
        {
            var bluetoothDevice = intent.GetParcelableExtra(BluetoothDevice.ExtraDevice).SomeNotNull();
            return bluetoothDevice.Map(x => (BluetoothDevice)x);
        }

        private static bool IsTurnedOff(Intent intent)
        {
            // A missing state extra falls back to -1, which never equals `State.Off`, so only an
            // explicit off report counts.
            return intent.Action == BluetoothAdapter.ActionStateChanged &&
                   intent.GetIntExtra(BluetoothAdapter.ExtraState, -1) == (int)State.Off;
        }

        public BluetoothBroadcastReceiver(IContainer container)
        {
            _controller = container.Resolve<IBluetoothConnectionController>();
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (IsTurnedOff(intent))
            {
                _controller.Disconnected();
            }

            // Any action other than ACL connected or disconnected that still carries a device
            // extra throws from inside this callback.
            GetBluetoothDevice(intent).MatchSome(device =>
            {
                switch (intent.Action)
                {
                    case BluetoothDevice.ActionAclConnected:
                        _controller.Connected(device.Name, device.Address, device.GetKind(), device.IsCarAudio());
                        break;
                    case BluetoothDevice.ActionAclDisconnected:
                        _controller.Disconnected();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(intent.Action));
                }
            });
        }
    }
}
