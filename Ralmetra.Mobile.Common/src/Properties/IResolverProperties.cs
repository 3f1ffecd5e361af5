using System;
using Optional;

namespace Ralmetra.Mobile.Common.Properties
{
    /// <summary>
    /// The resolver's answers kept between runs: when the current server addresses expire, and the
    /// pending addresses that are applied once they do.
    /// </summary>
    public interface IResolverProperties
    {
        Option<DateTimeOffset> ExpirationDate { get; }

        Option<DateTimeOffset> PendingExpirationDate { get; }

        Option<string> PendingBaseAddress { get; }

        Option<string> PendingMobileCatalogueHost { get; }

        Option<string> PendingSyncHost { get; }

        void UpdateExpirationDate(DateTimeOffset expirationDate);

        void UpdatePending(string baseAddress, string mobileCatalogueHost, string syncHost, DateTimeOffset expirationDate);

        void ClearPending();

        /// <summary>
        /// After a database migration the addresses are resolved again.
        /// </summary>
        void SetPostMigrationExpirationDate();

        /// <summary>
        /// The next start resolves the addresses whatever their expiry.
        /// </summary>
        void UpdateForceRefresh();
    }
}
