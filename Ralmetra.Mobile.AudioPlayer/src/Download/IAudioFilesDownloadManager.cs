/*
 * Queue manager for AudioFileDownloadItem built on the generic IDownloadManager, adding enqueueing
 * from three source shapes (audio id with IAudioFileModel, IAudioTocItemModel, AudioTocDto),
 * top-of-queue insertion, reordering and lookups.
 */
using Daltevan.DownloadManager;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Core.AudioPlayer.Model;

namespace Ralmetra.Mobile.AudioPlayer.Download
{
    public interface IAudioFilesDownloadManager : IDownloadManager<AudioFileDownloadItem>
    {
        void Enqueue(long audioId, IAudioFileModel item, AudioDownloadPriority priority);
        void Enqueue(IAudioTocItemModel item, AudioDownloadPriority priority);
        void Enqueue(AudioTocDto item, AudioDownloadPriority priority);
        void EnqueueInTop(AudioTocDto dto);
        void EnqueueInTop(long audioId, IAudioFileModel item);
        void ReorganizeQueue(int fileIndex, bool downloadAllFiles);
        AudioFileDownloadItem CreateDownloadItem(AudioTocDto dto, AudioDownloadPriority downloadPriority);
        /// <summary>
        /// CreateDownloadItem(dto) or CreateDownloadItem(dto, 0) binds to this overload, since int
        /// is an exact match; pass AudioDownloadPriority.Normal to reach the enum overload, whose
        /// value as int is 5.
        /// </summary>
        AudioFileDownloadItem CreateDownloadItem(AudioTocDto dto, int priority = 0);
        bool HasItemInQueue(AudioTocDto dto);
        AudioFileDownloadItem GetItemFromQueue(long audiobookId, int fileIndex);
        /// <summary>
        /// The item being downloaded, null when none.
        /// </summary>
        AudioFileDownloadItem CurrentItem { get; }
    }
}
