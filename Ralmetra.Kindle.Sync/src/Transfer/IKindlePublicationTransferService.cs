namespace Ralmetra.Kindle.Sync.Transfer;

/// <summary>
/// Kindle publications transfer between Core and device
/// </summary>
public interface IKindlePublicationTransferService
{
    /// <summary>
    /// Copy publications to device
    /// </summary>
    /// <param name="publicationRemoteIds">Copied publications remote id</param>
    void CopyContentToDevice(IReadOnlyCollection<long> publicationRemoteIds);

    /// <summary>
    /// Delete publications from device
    /// </summary>
    /// <param name="publicationRemoteIds">Removed publications remote id</param>
    void DeleteContentFromDevice(IReadOnlyCollection<long> publicationRemoteIds);
}
