/*
 * Turns an audio file download's completion or removal into a readiness notification for the
 * player's notification controller, keyed by audiobook remote id and file index.
 */
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using System;
using System.Runtime.CompilerServices;

namespace Ralmetra.Mobile.Sync.Extensions
{
    public static class AudioFileNotificationControllerExtensions
    {
        /// <summary>
        /// downloadFinish true reports the file as downloaded (ready to play), false as deleted (not ready).
        /// </summary>
        public static void OnAudioFileDownloadChange(this IAudioFileNotificationController controller
            , AudioFileDownloadItem downloadItem, bool downloadFinish = false)
        {
            // Both arguments are checked up front, so a null fails with ArgumentNullException
            // naming it instead of surfacing later as a NullReferenceException.
            if (controller is null)
            {
                throw new ArgumentNullException(nameof(controller));
            }
            if (downloadItem == null)
            {
                throw new ArgumentNullException(nameof(downloadItem));
            }

            // Because downloadFinish defaults to false, a caller that omits the flag reports
            // NotReady.
            controller.AudioFileChanged(downloadItem.AudiobookRemoteId, downloadItem.FileIndex
                , downloadFinish ? AudioFileChangeType.IsReady : AudioFileChangeType.NotReady);
        }
    }
}
