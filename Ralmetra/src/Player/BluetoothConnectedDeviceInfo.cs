namespace Ralmetra.Player
{
    /// <summary>
    /// The Bluetooth device the phone is connected to; car audio devices drive the automatic car view.
    /// </summary>
    public class BluetoothConnectedDeviceInfo
    {
        public BluetoothConnectedDeviceInfo(string name, string address, string kind, bool isCarAudio)
        {
            Name = name;
            Address = address;
            Kind = kind;
            IsCarAudio = isCarAudio;
        }

        public string Name { get; }

        public string Address { get; }

        public string Kind { get; }

        public bool IsCarAudio { get; }
    }
}
