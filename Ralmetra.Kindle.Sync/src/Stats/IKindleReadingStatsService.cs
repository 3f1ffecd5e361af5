namespace Ralmetra.Kindle.Sync.Stats;

/// <summary>
/// Kindle reading stats utility
/// </summary>
public interface IKindleReadingStatsService
{
    /// <summary>
    /// Collect reading stats
    /// </summary>
    /// <returns>List of reading stats</returns>
    IList<ReadBookData> CollectReadingStats();
}
