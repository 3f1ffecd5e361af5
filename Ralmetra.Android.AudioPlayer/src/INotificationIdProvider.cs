/*
 * Supplies an integer notification ID for each of five kinds: playback, audio file download, book
 * transaction, book download and sync.
 */
namespace Ralmetra.Android.AudioPlayer
{
    public interface INotificationIdProvider
    {
        int PlaybackNotification { get; }
        int AudioFileDownloadNotification { get; }
        int BookTransactionNotification { get; }
        int BookDownloadNotification { get; }
        int SyncNotification { get; }
    }
}
