/*
 * One persisted reading or listening session tied to a publication. It holds a local start time, a
 * length in seconds, an optional word count and regions, a UTC offset, and sent and finished
 * flags. ITimeStatsRepository creates these records, lists them and marks them sent or finished.
 */
using System;
using System.ComponentModel;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;

namespace Ralmetra.Mobile.Db.Publications.Stats
{
    public interface ITimeStats : IPersistedItem, INotifyPropertyChanged
    {
        Guid LocalId { get; }
        IPublication Publication { get; }
        DateTimeOffset LocalStartTime { get; }
        int LengthInSeconds { get; }
        /// <summary>
        /// Option, so a session with no word count is told apart from a count of zero.
        /// </summary>
        Option<int> WordCount { get; }
        bool Sent { get; }
        Option<string> SerializedRegions { get; }
        /// <summary>
        /// Whole hours as an int, so offsets such as +05:30 cannot be held exactly.
        /// </summary>
        int UtcOffsetHours { get; }
        bool IsAudio { get; }
        bool WasListen { get; }
        bool IsFinished { get; }

        void MarkAsSent();

        DateTimeOffset StartDate { get; }

        void UpdateIsFinished(bool isFinished);

        void UpdateLengthInSeconds(int lengthInSeconds);

        void UpdatePublication(IPublication publication);

        void UpdateSerializedRegions(string serializedRegions);

        void UpdateWordCount(Option<int> wordCountOrNone);

        /// <summary>
        /// Takes a callback that receives this record, for changes the specific Update methods do
        /// not cover.
        /// </summary>
        void Update(Action<ITimeStats> action);
    }
}
