/*
 * Storage contract for AudioContentDto records, looked up one at a time by audio id or grouped by
 * ebook id, where an ebook can have several audio records and one is reported as its default.
 */
using Ralmetra.Mobile.Common.Publication;
using System.Collections.Generic;

namespace Ralmetra.Mobile.AudioPlayer.AudioContent
{
    public interface IAudioContentRepository
    {
        void InsertAudioContent(AudioContentDto dto);
        void UpdateAudioContent(AudioContentDto dto);
        AudioContentDto GetAudioContentDto(long audioId);
        AudioContentDto GetDefaultAudioContentForEbook(long ebookId);
        IEnumerable<AudioContentDto> GetAllAudioForEbook(long ebookId);
        void Clear();
        /// <summary>
        /// isManulUpdate defaults to false, so existing callers that pass only the record get that
        /// value.
        /// </summary>
        AudioContentDto MakeAudioContentDefault(AudioContentDto audio, bool isManulUpdate = false);
        /// <summary>
        /// ebook is optional and defaults to null, so a record can be requested from the audio
        /// version alone.
        /// </summary>
        AudioContentDto CreateAudioContentFromVersion(IVersionInfo audio, IVersionInfo ebook = null);
    }
}
