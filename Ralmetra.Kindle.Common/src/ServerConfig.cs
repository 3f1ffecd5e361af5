using System;
using Ralmetra.Kindle.Common.Helpers;

namespace Ralmetra.Kindle.Common
{
    public class ServerConfig
    {
        /// <summary>
        /// Odd prime multiplier that spreads each field's hash before the next field is XORed in.
        /// </summary>
        private const int HashFactor = 397;

        /// <summary>
        /// Uses the constants with an expiration of the current moment, so the result is already at
        /// its expiry when returned.
        /// </summary>
        public static ServerConfig GetFallbackConfig()
        {
            return new ServerConfig(
                AppConstants.SyncServerUrl,
                AppConstants.BaseUrl,
                DateTimeOffset.Now);
        }

        /// <summary>
        /// Shared by both public constructors; null addresses throw, so neither address property is
        /// ever null afterwards.
        /// </summary>
        private ServerConfig(string syncAddress, string baseAddress)
        {
            SyncAddress = syncAddress ?? throw new ArgumentNullException(nameof(syncAddress));
            BaseAddress = baseAddress ?? throw new ArgumentNullException(nameof(baseAddress));
        }

        /// <summary>
        /// The expiry is relative to local now, e.g. a ten-minute timeToLive expires ten minutes
        /// after construction.
        /// </summary>
        public ServerConfig(string syncAddress, string baseAddress, TimeSpan timeToLive) : this(syncAddress, baseAddress)
        {
            ExpirationDate = DateTimeOffset.Now.Add(timeToLive);
        }


        public ServerConfig(string syncAddress, string baseAddress, DateTimeOffset expirationDate) : this(syncAddress, baseAddress)
        {
            ExpirationDate = expirationDate;
        }

        public string SyncAddress { get; }

        public string BaseAddress { get; }

        public DateTimeOffset ExpirationDate { get; }
        
        /// <summary>
        /// DateTimeOffset.Equals compares UTC instants, so expirations with different offsets but
        /// the same moment still count as equal.
        /// </summary>
        private bool Equals(ServerConfig other)
        {
            return 
                string.Equals(SyncAddress, other.SyncAddress) && 
                string.Equals(BaseAddress, other.BaseAddress) && 
                DateTimeOffset.Equals(ExpirationDate, other.ExpirationDate);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check keeps a derived instance from equaling a base one.
            if (obj.GetType() != GetType()) return false;
            return Equals((ServerConfig) obj);
        }

        public override int GetHashCode()
        {
            // Lets the multiplications wrap on overflow instead of throwing.
            unchecked
            {
                // Because the constructors reject null addresses, the zero fallbacks never apply.
                var hashCode = (SyncAddress?.GetHashCode() ?? 0) * HashFactor;
                hashCode = (hashCode ^ BaseAddress?.GetHashCode() ?? 0) * HashFactor;
                hashCode = (hashCode ^ ExpirationDate.GetHashCode());
                return hashCode;
            }
        }

        public override string ToString()
        {
            return $"SyncAddress: {SyncAddress}, BaseAddress: {BaseAddress}, " +
                   $"{nameof(ExpirationDate)}: {ExpirationDate}";
        }
    }
}
