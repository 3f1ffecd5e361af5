using Optional;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using Ralmetra.Mobile.Db.Audio.Models;

namespace Ralmetra.Mobile.Sync.Publications.Audio
{
    public interface IAudioWebClient
    {
        /// <summary>
        /// Retrieves audio toc and stores it in the database
        /// </summary>
        /// <param name="audioId">Asking audio remote id</param>
        /// <param name="ebookId">Asking ebook remote id</param>
        IObservable<Unit> RetrieveAndStoreAudioToc(Guid audioId, Option<Guid> ebookId);

        /// <summary>
        /// This overload returns a failure as an Exception instead of throwing it.
        /// </summary>
        Task<Option<Unit, Exception>> RetrieveAndStoreAudioToc(Guid audioId);

        /// <summary>
        /// Lists the available audio voices for a publication.
        /// </summary>
        IEnumerable<IAudioVoice> ListAllAvailableAudio(long remoteId);

        GenerateTtsResult SendGenerateTtsRequest(long remoteId);

        /// <summary>
        /// Returns an observable of Unit.
        /// </summary>
        IObservable<Unit> DownloadMappingFile(Guid audioId);
    }
}
