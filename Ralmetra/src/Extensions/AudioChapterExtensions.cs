using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Audio.Models;

namespace Ralmetra.Extensions
{
    public static class AudioChapterExtensions
    {
        /// <summary>
        /// A chapter row's state from the stored chapter: its file is on the device (Done), it
        /// waits in the download queue, it was partly downloaded (Progress), or nothing of it is
        /// here.
        /// </summary>
        public static DownloadableModelState DetermineDownloadState(this IAudioChapter chapter, bool isInDownloadQueue)
        {
            if (chapter.IsDownloaded)
            {
                return DownloadableModelState.Done;
            }
            if (isInDownloadQueue)
            {
                return DownloadableModelState.AddedToDownloadQueue;
            }
            return chapter.DownloadProgress is > 0 and < 100
                ? DownloadableModelState.Progress
                : DownloadableModelState.NotPresent;
        }
    }
}
