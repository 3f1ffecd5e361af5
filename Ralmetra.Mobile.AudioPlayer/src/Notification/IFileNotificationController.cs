/*
 * Publishing side of file events: download changes from a notification or a queue item, out of
 * disk space, file deletion and empty queue, mirrored by the four streams of
 * IFileNotificationService.
 */
using Ralmetra.Mobile.AudioPlayer.Download;

namespace Ralmetra.Mobile.AudioPlayer.Notification
{
    public interface IFileNotificationController
    {
        void NotifyAudioFileDownloadChanges(AudioFileNotification item);
        void NotifyAudioFileDownloadChanges(AudioFileDownloadItem item);
        void NotifyOutOfDiskSpace();
        void NotifyFileWasDeleted(AudioFileNotification item);
        void NotifyQueueEmpty();
    }
}
