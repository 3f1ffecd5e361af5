namespace Ralmetra.Mobile.Sync.Publications;

/// <summary>
/// Publication status in terms of file state and synchronization state.
/// </summary>
public enum SyncAction
{
    /// <summary>
    /// There's nothing to do at the moment.
    /// </summary>
    Ignore,
    /// <summary>
    /// Publication is not available on device, but can be downloaded, i.e. is available on shelf and has not expired.
    /// </summary>
    Download,
    /// <summary>
    /// There's new version of publication available online.
    /// </summary>
    Update
}
