/*
 * Ebook form of a publication and the counterpart of IAudiobook. It has an optional linked
 * audiobook together with that audio's voice, duration and TTS flag, plus quotes and methods to
 * store or delete content and set the presentation mode.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Optional;
using System.ComponentModel;
using Ralmetra.Mobile.Db.Models;

namespace Ralmetra.Mobile.Db.Publications.Models
{
    public interface IEbook : IPublication, IPersistedItem, INotifyPropertyChanged
    {
        int TotalRalmetraPages { get; }

        bool HasLinkedAudio { get; }

        bool SyncedAudioIsTts { get; }

        string SyncedAudioVoiceName { get; }

        /// <summary>
        /// Option, so an ebook without a known audio duration yields none instead of a zero
        /// TimeSpan.
        /// </summary>
        Option<TimeSpan> SyncedAudioDuration { get; }

        Option<IAudiobook> LinkedAudiobook { get; }

        IEnumerable<IQuote> Quotes { get; }

        bool IsPartOfSynchrobook { get; }

        void UpdateLinkedAudiobook(IAudiobook audiobook);

        void ResetLinkedAudiobook();

        /// <summary>
        /// Takes file metadata and a short order, the same inputs as
        /// IPublicationFactory.CreatePublicationContent for an ebook.
        /// </summary>
        void StoreContent(FileMetadata content, short order);

        void DeleteContent(IPublicationContent content);

        /// <summary>
        /// IPublication declares the same signature, so one public method in an implementing class
        /// satisfies both interfaces.
        /// </summary>
        void UpdatePresentationMode(PresentationMode mode);
    }
}
