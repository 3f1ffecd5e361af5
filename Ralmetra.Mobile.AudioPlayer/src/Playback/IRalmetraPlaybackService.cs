/*
 * Playback contract extended with ebook and audio pairing: InitializeBooksInfo takes the document
 * and audiobook versions, playback can start from an EpubPosition or an AudioPosition, and current
 * positions are readable in both forms plus a nullable encoded long.
 */
using System;
using System.Reactive;
using Ralmetra.Core.Audio;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.Common.Publication;

namespace Ralmetra.Mobile.AudioPlayer.Playback
{
    public interface IRalmetraPlaybackService : IPlaybackService
    {
        IObservable<Unit> InitializeBooksInfo(IVersionInfo document, IVersionInfo audioBook);
        void PlayFromDocumentPosition(EpubPosition documentPosition);
        void PlayFromAudioPosition(AudioPosition audioPosition);
        AudioPosition CurrentAudioPosition { get; }
        EpubPosition CurrentDocumentPosition { get; }
        long? EncodedDocumentPosition { get; }
        void SyncAudioToDocument();
        bool IsInitializedWithAudio(IVersionInfo audio);
        void SaveAudioPosition();
        /// <summary>
        /// One call both pauses and syncs, unlike Pause on the base contract.
        /// </summary>
        void PauseAndSync();
        Guid BookPositionRequestOwnerId { get; }
        IObservable<Unit> AudiobookStopStream { get; }
    }
}
