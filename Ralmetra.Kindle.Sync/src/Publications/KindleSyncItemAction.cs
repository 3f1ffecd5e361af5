namespace Ralmetra.Kindle.Sync.Publications;

/// <summary>
/// Kindle sync publication - server request types
/// </summary>
public enum KindleSyncItemAction
{
    /// <summary>
    /// Just ignore any request event nothing has changes
    /// </summary>
    Ignore,

    /// <summary>
    /// Download publication from scrarch
    /// </summary>
    Download,

    /// <summary>
    /// Update changes publication content
    /// </summary>
    Update
}
