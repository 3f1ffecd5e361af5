using System;
using System.Globalization;
using Ralmetra.Mobile.Common.Properties;
using Optional;

namespace Ralmetra.Properties
{
    /// <summary>
    /// The resolver's answers in the app's stored settings (outside the database, which a migration
    /// may still be opening): dates as round-trip strings, an empty value for none.
    /// </summary>
    public class ResolverProperties : IResolverProperties
    {
        private const string ExpirationDateKey = "resolver_expiration_date";
        private const string PendingExpirationDateKey = "resolver_pending_expiration_date";
        private const string PendingBaseAddressKey = "resolver_pending_base_address";
        private const string PendingMobileCatalogueHostKey = "resolver_pending_mobile_catalogue_host";
        private const string PendingSyncHostKey = "resolver_pending_sync_host";

        private readonly ISettings _settings;

        public ResolverProperties(ISettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public Option<DateTimeOffset> ExpirationDate => ReadDate(ExpirationDateKey);

        public Option<DateTimeOffset> PendingExpirationDate => ReadDate(PendingExpirationDateKey);

        public Option<string> PendingBaseAddress => Read(PendingBaseAddressKey);

        public Option<string> PendingMobileCatalogueHost => Read(PendingMobileCatalogueHostKey);

        public Option<string> PendingSyncHost => Read(PendingSyncHostKey);

        public void UpdateExpirationDate(DateTimeOffset expirationDate) => WriteDate(ExpirationDateKey, expirationDate);

        public void UpdatePending(string baseAddress, string mobileCatalogueHost, string syncHost, DateTimeOffset expirationDate)
        {
            _settings.AddOrUpdateValue(PendingBaseAddressKey, baseAddress);
            _settings.AddOrUpdateValue(PendingMobileCatalogueHostKey, mobileCatalogueHost);
            _settings.AddOrUpdateValue(PendingSyncHostKey, syncHost);
            WriteDate(PendingExpirationDateKey, expirationDate);
        }

        public void ClearPending()
        {
            _settings.Remove(PendingBaseAddressKey);
            _settings.Remove(PendingMobileCatalogueHostKey);
            _settings.Remove(PendingSyncHostKey);
            _settings.Remove(PendingExpirationDateKey);
        }

        /// <summary>
        /// Expired now: the next sync asks the resolver again.
        /// </summary>
        public void SetPostMigrationExpirationDate() => UpdateExpirationDate(DateTimeOffset.Now);

        /// <summary>
        /// No current expiry: any pending answer is newer and the next sync asks the resolver.
        /// </summary>
        public void UpdateForceRefresh() => _settings.Remove(ExpirationDateKey);

        private Option<string> Read(string key) => _settings.GetValueOrDefault(key, string.Empty).SomeWhen(value => value.Length > 0);

        private Option<DateTimeOffset> ReadDate(string key) => Read(key).FlatMap(value =>
            DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date) ? date.Some() : Option.None<DateTimeOffset>());

        private void WriteDate(string key, DateTimeOffset date) => _settings.AddOrUpdateValue(key, date.ToString("o", CultureInfo.InvariantCulture));
    }
}
