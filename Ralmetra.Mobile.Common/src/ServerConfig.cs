using System;

namespace Ralmetra.Mobile.Common
{
    /// <summary>
    /// Server addresses the resolver handed out and how long they stay valid.
    /// </summary>
    public class ServerConfig
    {
        public ServerConfig(string syncAddress, string baseAddress, DateTimeOffset expirationDate)
        {
            SyncAddress = syncAddress ?? throw new ArgumentNullException(nameof(syncAddress));
            BaseAddress = baseAddress ?? throw new ArgumentNullException(nameof(baseAddress));
            ExpirationDate = expirationDate;
        }

        public string SyncAddress { get; }

        public string BaseAddress { get; }

        public DateTimeOffset ExpirationDate { get; }
    }
}
