/*
 * Reactive contract for the work between an ebook and its audio: finding audio content, fetching
 * mapping data, building the audio list, buying and downloading audio, lector and update handling,
 * TTS requests and synchrobook acknowledgements. Every operation returns an IObservable, so
 * results and errors arrive through subscription. Unit results carry no value and only signal
 * completion or failure.
 */
using Ralmetra.Core.Audio;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common.Publication;
using System;
using System.Reactive;

namespace Ralmetra.Mobile.AudioPlayer.AudioContent
{
    public interface IAudioContentService
    {
        IObservable<IAudioContentInfo> GetAudioContent(IVersionInfo doc);
        IObservable<OptimizedAudioMeta> GetMappingFileForAudio(IVersionInfo doc);
        IObservable<Unit> DownloadMapping(IVersionInfo audio, IVersionInfo document);
        /// <summary>
        /// Needs both the epub and the audio version, and yields the IAudioListModel that
        /// IPlaybackService.InitializeAudioList accepts.
        /// </summary>
        IObservable<IAudioListModel> CreateAudioList(IVersionInfo epubInfo, IVersionInfo audioInfo);
        IObservable<AudioTocDto> RemoveAudioFile(AudioTocDto audioFile);
        IObservable<IVersionInfo> BuyAudio(AudioContentDto audioContent);
        IObservable<IVersionInfo> DownloadAudioDocument(AudioContentDto audioContent);
        /// <summary>
        /// Answers with an IAudioContentInfo, the same type UpdateToLector takes, so its result can
        /// be passed straight on.
        /// </summary>
        IObservable<IAudioContentInfo> CheckIfLectorVersionIsAvailable(AudioContentDto audioContentDto, IVersionInfo epub);
        IObservable<Unit> LectorUpdateWasPresentedToUser(AudioContentDto lectorAudioContentDto);
        IObservable<Unit> DeleteAudioContent(IVersionInfo audio);
        IObservable<Unit> UpdateToLector(IAudioContentInfo lector);
        /// <summary>
        /// IsUpdateAvailable gives only a yes or no for an epub id, GetAvailableAudioUpdate returns
        /// the record itself, and MarkAudioAsUpdated takes such a record.
        /// </summary>
        IObservable<bool> IsUpdateAvailable(long epubId);
        IObservable<AudioContentDto> GetAvailableAudioUpdate(long epubId);
        IObservable<Unit> MarkAudioAsUpdated(AudioContentDto audioContent);
        IObservable<GenerteTtsResult> RequestTtsGeneration(long documentId);
        IObservable<Unit> OnSynchrobookMergedMessageShown(AudioContentDto audioContent);
        IObservable<Unit> OnSynchrobookConflictSolved(AudioContentDto audioContent);
    }
}
