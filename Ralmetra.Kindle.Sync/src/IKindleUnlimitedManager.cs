using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Kindle.Sync.Stats;

namespace Ralmetra.Kindle.Sync;

/// <summary>
/// Kindle Unlimited management
/// </summary>
public interface IKindleUnlimitedManager
{
    /// <summary>
    /// Process server Unlimited response
    /// </summary>
    void ProcessUnlimitedResponse(AbstractUnlimitedResponse unlimitedResponse);

    /// <summary>
    /// Process server Unlimited response with give reading stats
    /// </summary>
    void ProcessUnlimitedResponse(AbstractUnlimitedResponse unlimitedResponse, IList<ReadBookData> readingStats);
}
