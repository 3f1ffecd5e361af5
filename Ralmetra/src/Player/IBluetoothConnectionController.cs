/*
 * Receives Bluetooth connect events, with device name, address, kind and a car-audio flag, and
 * disconnect events.
 */
namespace Ralmetra.Player
{
    public interface IBluetoothConnectionController
    {
        void Connected(string name, string address, string kind, bool isCarAudio);
        void Disconnected();
    }
}
