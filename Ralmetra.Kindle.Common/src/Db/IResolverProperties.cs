using System;
using Optional;

namespace Ralmetra.Kindle.Common.Db
{
    /// <summary>The resolver's answers: the current expiry and the pending (not yet applied) server data.</summary>
    public interface IResolverProperties
    {
        Option<DateTimeOffset> ExpirationDate { get; }
        Option<DateTimeOffset> PendingExpirationDate { get; }
        Option<string> PendingBaseAddress { get; }
        Option<string> PendingSyncHost { get; }

        void UpdateExpirationDate(DateTimeOffset expirationDate);
        void UpdatePending(string baseAddress, string syncHost, DateTimeOffset expirationDate);
        void ClearPending();
    }
}
