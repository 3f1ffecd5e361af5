/*
 * Audiobook form of a publication: voice name, duration, chapters and a total in seconds, plus an
 * optional linked ebook that UpdateLinkedEbook sets and ResetLinkedEbook clears.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Mobile.Common.Data;
using Optional;
using Ralmetra.Mobile.Db.Audio.Models;
using System.ComponentModel;
using Ralmetra.Mobile.Db.Models;

namespace Ralmetra.Mobile.Db.Publications.Models
{
    public interface IAudiobook : IPublication, IPersistedItem, INotifyPropertyChanged
    {
        string AudioVoiceName { get; }

        /// <summary>
        /// AudioDuration is a TimeSpan, while TotalSeconds below is a plain int count.
        /// </summary>
        TimeSpan AudioDuration { get; }

        Option<IEbook> LinkedEbook { get; }

        IEnumerable<IAudioChapter> Chapters { get; }

        bool IsPartOfSynchrobook { get; }

        void UpdateLinkedEbook(IEbook ebook);

        void ResetLinkedEbook();

        int TotalSeconds { get; }

        void RemoveChapters();
    }
}
