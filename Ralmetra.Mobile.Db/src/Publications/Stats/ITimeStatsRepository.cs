/*
 * Storage for time-stats records. It creates them, with one overload that also takes an audio flag
 * and a publication Guid. It lists unsent, unfinished or date-ranged stats, and marks given stats
 * as sent or finished, or every record as sent.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;

namespace Ralmetra.Mobile.Db.Publications.Stats
{
    public interface ITimeStatsRepository : IReadRepository<ITimeStats>
    {
        void MarkStatsAsSend(IEnumerable<ITimeStats> statsId);
        IEnumerable<ITimeStats> GetNotSendStats();
        void MarkStatsAsFinished(IEnumerable<ITimeStats> stats);
        IEnumerable<ITimeStats> GetNotFinishedStats();
        /// <summary>
        /// Selects stats by a DateRange value rather than two separate instants.
        /// </summary>
        IEnumerable<ITimeStats> GetStatsBetween(DateRange range);
        void Clear();
        ITimeStats Create(DateTimeOffset startDate, int lengthInSeconds);
        /// <summary>
        /// This overload links the new record to a publication by Guid and sets the audio flag; the
        /// shorter one takes neither.
        /// </summary>
        ITimeStats Create(DateTimeOffset startDate, int lengthInSeconds, bool isAudio, Guid publicationId);
        void MarkAllAsSend();
    }
}
