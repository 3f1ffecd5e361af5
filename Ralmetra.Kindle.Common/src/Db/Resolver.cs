/*
 * Holds expiration dates and pending addresses as plain strings, persisted with the store.
 */
namespace Ralmetra.Kindle.Common.Db
{
    public sealed class Resolver
    {
        public string ExpirationDate { get; set; }
        public string PendingExpirationDate { get; set; }
        public string PendingBaseAddress { get; set; }
        public string PendingSyncHost { get; set; }
    }
}
