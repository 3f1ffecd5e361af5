/*
 * Network contract for audio: mapping file download, purchase, listing available audio, document
 * download, catalogue table of contents and TTS generation requests.
 */
using Ralmetra.Core.Audio;
using Ralmetra.Mobile.Common.Publication;
using System;
using System.Collections.Generic;
using System.Reactive;

namespace Ralmetra.Mobile.AudioPlayer.AudioContent
{
    public interface IAudioWebClient
    {
        IObservable<Unit> DownloadMappingFile(IVersionInfo audio);
        IObservable<IVersionInfo> BuyAudioContent(AudioContentDto audioContent);
        /// <summary>
        /// The only member here not returning an IObservable; it hands back an IEnumerable
        /// directly.
        /// </summary>
        IEnumerable<AudioContentDto> ListAllAvailableAudio(long docDocumentId);
        IObservable<IVersionInfo> DownloadAudioDocument(AudioContentDto audioContent);
        /// <summary>
        /// GetAudioTocFromCatalogue returns the items, while RetrieveAndStoreAudioToc only signals
        /// completion; its ebookId is optional and defaults to null.
        /// </summary>
        IObservable<IEnumerable<AudioTocItem>> GetAudioTocFromCatalogue(long audioId);
        IObservable<Unit> RetrieveAndStoreAudioToc(long audioId, long? ebookId = null);
        IObservable<GenerteTtsResult> SendGenerateTtsRequest(long ebookId);
    }
}
