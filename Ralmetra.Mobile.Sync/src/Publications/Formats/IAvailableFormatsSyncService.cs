using System.Collections.Generic;

namespace Ralmetra.Mobile.Sync.Publications.Formats;

/// <summary>
/// Interface of service for synchronization data about available formats of eBook
/// </summary>
public interface IAvailableFormatsSyncService
{
    /// <summary>
    /// Synchronizes information about available formats eBooks
    /// </summary>
    /// <param name="remoteIds">Remote ids of publications</param>
    void SyncPublications(IEnumerable<long> remoteIds);
}
