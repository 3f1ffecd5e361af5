namespace Ralmetra.Kindle.Sync.Publications;

/// <summary>
/// Kindle publication sync item data needed for synchronize content
/// </summary>
public interface IKindlePublicationSyncItem
{
    /// <summary>
    /// Server requested action for syncing publication
    /// </summary>
    KindleSyncItemAction RequestedItemAction { get; }
}
