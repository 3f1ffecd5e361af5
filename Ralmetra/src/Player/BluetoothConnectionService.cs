using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Optional;

namespace Ralmetra.Player
{
    /// <summary>
    /// Tells the connection changes the platform reports (Connected/Disconnected) on ConnectionStream;
    /// the platform finds the device connected now.
    /// </summary>
    public abstract class BluetoothConnectionService : IBluetoothConnectionService, IBluetoothConnectionController
    {
        private readonly Subject<Option<BluetoothConnectedDeviceInfo>> _connectionStream = new Subject<Option<BluetoothConnectedDeviceInfo>>();

        public IObservable<Option<BluetoothConnectedDeviceInfo>> ConnectionStream => _connectionStream.AsObservable();

        public abstract Option<BluetoothConnectedDeviceInfo> GetConnectedDeviceInfo();

        public void Connected(string name, string address, string kind, bool isCarAudio)
        {
            _connectionStream.OnNext(new BluetoothConnectedDeviceInfo(name, address, kind, isCarAudio).Some());
        }

        public void Disconnected()
        {
            _connectionStream.OnNext(Option.None<BluetoothConnectedDeviceInfo>());
        }
    }
}
