namespace Ralmetra.Mobile.Sync.Download.Publication.Audio;

///<summary>
///Indicates whether audio download queue is empty or not
/// <see cref="IAudioDownloadService.DownloadQueueStateStream"/>
///</summary>
public enum DownloadingQueueState
{

    /// <summary>
    /// The two states reported on DownloadQueueStateStream.
    /// </summary>
    IsEmpty,
    IsDownloading
}
