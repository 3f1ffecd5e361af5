namespace Ralmetra.Mobile.Sync.Download.Publication.Audio;

/// <summary>
/// Defines download priority for <see cref="AudioFileDownloadItem"/>
/// </summary>
public enum AudioDownloadPriority
{
    /// <summary>
    /// The gaps between values leave room for priorities in between; Immediate is far above the
    /// rest.
    /// </summary>
    Low = 1,
    Normal = 5,
    High = 10,
    Immediate = 100
}
