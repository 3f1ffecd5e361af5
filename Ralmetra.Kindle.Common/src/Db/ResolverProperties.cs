using System;
using System.Globalization;
using Optional;

namespace Ralmetra.Kindle.Common.Db
{
    /// <summary>Keeps the resolver's values in the database's Resolver record (dates as round-trip strings) and saves on each change.</summary>
    public class ResolverProperties : IResolverProperties
    {
        private readonly IKindleDatabase _database;

        public ResolverProperties(IKindleDatabase database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        public Option<DateTimeOffset> ExpirationDate => ParseDate(_database.Resolver.ExpirationDate);
        public Option<DateTimeOffset> PendingExpirationDate => ParseDate(_database.Resolver.PendingExpirationDate);
        public Option<string> PendingBaseAddress => _database.Resolver.PendingBaseAddress.SomeNotNull();
        public Option<string> PendingSyncHost => _database.Resolver.PendingSyncHost.SomeNotNull();

        public void UpdateExpirationDate(DateTimeOffset expirationDate)
        {
            _database.Resolver.ExpirationDate = expirationDate.ToString("o", CultureInfo.InvariantCulture);
            _database.SaveAsync().GetAwaiter().GetResult();
        }

        public void UpdatePending(string baseAddress, string syncHost, DateTimeOffset expirationDate)
        {
            _database.Resolver.PendingBaseAddress = baseAddress;
            _database.Resolver.PendingSyncHost = syncHost;
            _database.Resolver.PendingExpirationDate = expirationDate.ToString("o", CultureInfo.InvariantCulture);
            _database.SaveAsync().GetAwaiter().GetResult();
        }

        public void ClearPending()
        {
            _database.Resolver.PendingBaseAddress = null;
            _database.Resolver.PendingSyncHost = null;
            _database.Resolver.PendingExpirationDate = null;
            _database.SaveAsync().GetAwaiter().GetResult();
        }

        private static Option<DateTimeOffset> ParseDate(string value) =>
            DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date) ? date.Some() : Option.None<DateTimeOffset>();
    }
}
