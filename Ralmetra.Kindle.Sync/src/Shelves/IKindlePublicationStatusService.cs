using Ralmetra.Kindle.Common.Data;

namespace Ralmetra.Kindle.Sync.Shelves;

/// <summary>
/// Publication status service
/// </summary>
public interface IKindlePublicationStatusService
{
    /// <summary>
    /// Update statuses of all publications
    /// </summary>
    IList<IKindlePublicationOnDevice> UpdateStatuses();
}
