/*
 * Subscribing side for file events: download and deletion events carry an AudioFileNotification,
 * while empty-queue and low-disk events carry only Unit.
 */
using System;
using System.Reactive;

namespace Ralmetra.Mobile.AudioPlayer.Notification
{
    public interface IFileNotificationService
    {
        IObservable<AudioFileNotification> AudioFilesDownloadNotificationStream { get; }
        IObservable<AudioFileNotification> AudioFileDeleteNotificationStream { get; }
        IObservable<Unit> QueueEmptyStream { get; }
        IObservable<Unit> UnsufficientDiskSpaceStream { get; }
    }
}
