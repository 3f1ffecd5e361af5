/*
 * Storage contract for AudioTocDto rows found by audiobook id and file index, with separate
 * updates for the whole row and its progress.
 */
using System.Collections.Generic;

namespace Ralmetra.Mobile.AudioPlayer.TableOfContent
{
    public interface IAudioTocRepository
    {
        void InsertToc(AudioTocDto dto);
        void UpdateToc(AudioTocDto dto);
        /// <summary>
        /// GetTocsForAudioBookId returns a List, while GetNotDownloadedTocs returns an IEnumerable.
        /// </summary>
        List<AudioTocDto> GetTocsForAudioBookId(long audioBookId);
        IEnumerable<AudioTocDto> GetNotDownloadedTocs(long audioBookId);
        AudioTocDto GetAudioToc(long audioId, int fileIndex);
        void UpdateTocProgress(AudioTocDto dto);
        void Clear();
    }
}
