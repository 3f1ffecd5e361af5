/*
 * Reactive contract for the audio file download queue: requesting a whole audiobook or single
 * files at an AudioDownloadPriority, checking and reading queued items, removing them per file,
 * per audiobook or all at once, reordering and stopping. Queue changes return IObservable<Unit>,
 * while HasItemInQueue, HasItemInQueueWithPriority, GetItemFromQueue and GetDownloadQueue answer
 * synchronously.
 */
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Mobile.Common.Publication;
using System;
using System.Collections.Generic;
using System.Reactive;

namespace Ralmetra.Mobile.AudioPlayer.Download
{
    public interface IAudioFileDownloadService
    {
        /// <summary>
        /// fileIndex defaults to -1 and downloadAllFiles to true, so a call with only audioInfo
        /// uses those values; ReorganizeDownloadQueue takes the same pair.
        /// </summary>
        IObservable<Unit> OnAudioRequest(IVersionInfo audioInfo, int fileIndex = -1, bool downloadAllFiles = true);
        bool HasItemInQueue(TableOfContent.AudioTocDto dto);
        AudioFileDownloadItem GetItemFromQueue(long audioBookId, int fileIndex);
        /// <summary>
        /// A file is named either by audiobook id plus file index or by its AudioTocDto;
        /// HasItemInQueueWithPriority offers both forms.
        /// </summary>
        bool HasItemInQueueWithPriority(long audioBookId, int fileIndex, AudioDownloadPriority priority);
        bool HasItemInQueueWithPriority(TableOfContent.AudioTocDto dto, AudioDownloadPriority priority);
        IObservable<Unit> OnDownloadSingleItem(TableOfContent.AudioTocDto dto, AudioDownloadPriority priority);
        /// <summary>
        /// This overload takes an IAudioFileModel with the audiobook id instead of an AudioTocDto.
        /// </summary>
        IObservable<Unit> OnDownloadSingleItem(long audioBookId, IAudioFileModel item, AudioDownloadPriority priority);
        IObservable<Unit> RemoveItemFromQueue(TableOfContent.AudioTocDto dto);
        IObservable<Unit> RemoveItemsForAudiobook(long documentId);
        IObservable<Unit> RemoveNotPriorityItemsFromQueue(long documentId);
        IObservable<Unit> RemoveAllItemsFromQueue();
        IObservable<Unit> MoveItemToTop(long audioBookId, IAudioFileModel item);
        IObservable<Unit> DownloadAllChapters(IVersionInfo audioInfo);

        IObservable<Unit> ReorganizeDownloadQueue(int fileIndex, bool downloadAllFiles);
        void StopDownloadService();
        IEnumerable<AudioFileDownloadItem> GetDownloadQueue(long audioBookId);
        IObservable<Unit> StopDownloadAudio(long audioBookId);
    }
}
