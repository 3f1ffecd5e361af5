/*
 * Immutable connectivity snapshot with value equality: two notifications with the same connected
 * and Wi-Fi flags compare equal.
 */
namespace Ralmetra.Mobile.Common.Settings.Network
{
    public class ConnectivityStateChangeNotification
    {
        public ConnectivityStateChangeNotification(bool isConnected, bool isWifi)
        {
            IsConnected = isConnected;
            IsWifi = isWifi;
        }

        public bool IsConnected { get; }
        public bool IsWifi { get; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            var notification = obj as ConnectivityStateChangeNotification;
            if (notification == null)
                return false;
            return IsConnected == notification.IsConnected && IsWifi == notification.IsWifi;
        }
        public override int GetHashCode()
        {
            // XOR gives equal states equal hashes; connected-only and Wi-Fi-only states also share
            // a hash, which Equals still tells apart.
            return IsConnected.GetHashCode()^IsWifi.GetHashCode();
        }
    }
}
