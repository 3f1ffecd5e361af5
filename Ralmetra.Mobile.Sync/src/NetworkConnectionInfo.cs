/*
 * Holds a snapshot of network reachability and the active connection profiles. It compares an
 * older snapshot (the instance) with a newer one passed in, to detect transitions such as losing
 * the connection or gaining Wi-Fi. Equality and hashing cover the connection flag and the profile
 * list in order, so two snapshots compare equal only when the state really matches.
 */
using Microsoft.Maui.Networking;
using JetBrains.Annotations;

namespace Ralmetra.Mobile.Sync;

public readonly struct NetworkConnectionInfo : IEquatable<NetworkConnectionInfo>
{
   private const int HashFactor = 397;
   public NetworkConnectionInfo(bool isConnected, [NotNull] IEnumerable<ConnectionProfile> connectionTypes)
   {
      if (connectionTypes == null)
         throw new ArgumentNullException(nameof(connectionTypes));
      IsConnected     = isConnected;
      // Copies the sequence into a new list so later changes to the caller's collection don't
      // alter this snapshot.
      ConnectionTypes = connectionTypes.ToList();
   }

   /// <summary>
   /// Only NetworkAccess.Internet counts as connected; local or constrained access gives false.
   /// </summary>
   public NetworkConnectionInfo(NetworkAccess networkAccess, [NotNull] IEnumerable<ConnectionProfile> connectionTypes)
      : this(networkAccess == NetworkAccess.Internet, connectionTypes) { }

   /// <summary>
   /// Null only in a default-constructed value; HasWifi and HasGsm then stop at the false
   /// IsConnected before reading it.
   /// </summary>
   private IList<ConnectionProfile> ConnectionTypes { get; }

   public bool IsConnected { get; }

   /// <summary>
   /// A profile reported while disconnected does not count.
   /// </summary>
   public bool HasWifi => IsConnected && ConnectionTypes.Any(x => x == ConnectionProfile.WiFi);

   public bool HasGsm => IsConnected    && ConnectionTypes.Any(x => x == ConnectionProfile.Cellular);

   public bool ConnectionLost(NetworkConnectionInfo newConnectionState)
   {
      return IsConnected && !newConnectionState.IsConnected;
   }

   public bool ConnectionGain(NetworkConnectionInfo newConnectionState)
   {
      return !IsConnected && newConnectionState.IsConnected;
   }

   public bool WifiLost(NetworkConnectionInfo newNetworkState)
   {
      return HasWifi && !newNetworkState.HasWifi;
   }

   public bool GsmGained(NetworkConnectionInfo newNetworkState)
   {
      return (!IsConnected || !HasGsm) && newNetworkState.HasGsm;
   }

   public bool WifiGained(NetworkConnectionInfo newNetworkState)
   {
      return !HasWifi && newNetworkState.HasWifi;
   }

   public bool Equals(NetworkConnectionInfo other)
   {
      // Order matters: [WiFi, Cellular] and [Cellular, WiFi] are unequal.
      return (ConnectionTypes == null
                 ? other.ConnectionTypes == null
                 : other.ConnectionTypes != null && ConnectionTypes.SequenceEqual(other.ConnectionTypes))
             && IsConnected == other.IsConnected;
   }

   public override bool Equals(object? obj)
   {
      if (obj is null)
         return false;

      return obj is NetworkConnectionInfo info && Equals(info);
   }

   public override int GetHashCode()
   {
      // Folds the profiles in order, matching the order-sensitive Equals.
      return (ConnectionTypes != null ? ConnectionTypes.Aggregate(0, (h, x) => h * HashFactor ^ x.GetHashCode()) : 0) * HashFactor ^ IsConnected.GetHashCode();
   }

   public static bool operator ==(NetworkConnectionInfo x, NetworkConnectionInfo y) => x.Equals(y);

   public static bool operator !=(NetworkConnectionInfo x, NetworkConnectionInfo y) => !(x == y);
}
