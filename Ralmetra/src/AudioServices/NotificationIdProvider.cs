using Ralmetra.Android.AudioPlayer;

namespace Ralmetra.AudioServices
{
    /// <summary>
    /// One id for each kind of notification the older app shows; the ids the current app also
    /// uses are the same numbers (download 4, sync 5, audio download 6, playback 7).
    /// </summary>
    public class NotificationIdProvider : INotificationIdProvider
    {
        public int BookDownloadNotification => 4;
        public int SyncNotification => 5;
        public int AudioFileDownloadNotification => 6;
        public int PlaybackNotification => 7;
        public int BookTransactionNotification => 8;
    }
}
