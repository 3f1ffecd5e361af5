/*
 * Audio content operations keyed by publication, audio voice, document, audiobook and chapter ids.
 * The observable calls load content info, check for and apply lector updates, request TTS
 * generation, buy audio and mark audio as updated. Other observable calls download or fetch
 * mappings and build an audio list. The void calls remove an audio chapter's file, mark it
 * deleted, restore its download progress and clear voices for an ebook.
 */
using System.Reactive;
using Ralmetra.Core.Audio;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Mobile.Sync.Publications.Audio;
using Optional;

namespace Ralmetra.Player
{
    public interface IAudioContentService
    {
        IObservable<Option<AudioContentInfo>> GetAudioContent(Guid publicationId);

        IObservable<Unit> OnSynchrobookMergedMessageShown(Guid audioVoiceId);
        
        IObservable<Unit> OnSynchrobookConflictSolved(Guid audioVoiceId);

        IObservable<Option<AudioContentInfo>> CheckIfLectorVersionIsAvailable(Guid audioVoiceId, Guid publicationId, bool considerUserNotified);

        void LectorUpdateWasPresentedToUser(AudioContentInfo contentInfo);

        IObservable<GenerateTtsResult> RequestTtsGeneration(long remoteId);

        IObservable<Unit> MarkAudioAsUpdated(AudioContentInfo contentInfo);

        IObservable<Unit> DownloadMapping(Guid audioId, Guid documentId);

        /// <summary>
        /// Takes the document id first and the audio id second, the reverse of DownloadMapping's
        /// parameter order.
        /// </summary>
        IObservable<IAudioListModel> CreateAudioList(Guid documentId, Guid audioId);

        IObservable<OptimizedAudioMeta> GetMappingFileForAudio(Guid audiobookId);

        /// <summary>
        /// Unlike GetMappingFileForAudio, it returns Option&lt;OptimizedAudioMeta, Exception&gt;,
        /// so an exception can come back as a value.
        /// </summary>
        IObservable<Option<OptimizedAudioMeta, Exception>> GetMappingFileForAudioWithError(Guid audiobookId);

        IObservable<AudioContentInfo> BuyAudio(AudioContentInfo contentInfo);

        IObservable<Unit> UpdateToLector(AudioContentInfo lector, bool isManualUpdate);

        void RemoveAudioFile(Guid audioChapterId);

        void MarkAudioChapterAsDeleted(Guid audioChapterId);

        void RestoreAudioChapterDownloadProgress(Guid audioChapterId);

        void ClearVoicesForEbook(long ebookRemoteId);
        
        IObservable<Option<Guid>> IsLectorUpdateAvailable(Guid documentId);
    }
}
