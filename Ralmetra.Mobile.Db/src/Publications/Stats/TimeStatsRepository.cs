/*
 * Reads and writes TimeStats records through the Realm passed to the base ReadRepository. Sessions
 * are created as unfinished and unsent; MarkStatsAsFinished then finishes them, GetNotSendStats
 * offers finished unsent ones for upload, and MarkStatsAsSend or MarkAllAsSend flag them once
 * sent. The query methods return live Realm results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;
using Realms;


namespace Ralmetra.Mobile.Db.Publications.Stats
{
    internal class TimeStatsRepository : ReadRepository<ITimeStats, TimeStats>, ITimeStatsRepository
    {
        public TimeStatsRepository(Realm realm) : base(realm)
        {
        }

        /// <summary>
        /// Each MarkAsSent does its own Write inside this outer Write, so the whole batch goes
        /// through one enclosing write.
        /// </summary>
        public void MarkStatsAsSend(IEnumerable<ITimeStats> stats)
        {
            Write(() =>
            {
                foreach (var stat in stats)
                {
                    stat.MarkAsSent();
                }
            });
        }

        public IEnumerable<ITimeStats> GetNotSendStats()
        {
            return Realm
                .All<TimeStats>()
                .Where(stats => stats.Sent == false && stats.IsFinished); // note: unfinished stats mustn't send.
        }

        /// <summary>
        /// Each call raises the access count again, even for a stat that is already finished. A
        /// stat with no publication is marked finished without raising any count.
        /// </summary>
        public void MarkStatsAsFinished(IEnumerable<ITimeStats> stats)
        {
            Write(() =>
            {
                foreach (var stat in stats)
                {
                    stat.Publication?.IncreaseAccessCount();
                    stat.UpdateIsFinished(true);
                }
            });
        }

        public IEnumerable<ITimeStats> GetNotFinishedStats()
        {
            return Realm
                .All<TimeStats>()
                .Where(stats => stats.IsFinished == false);
        }

        /// <summary>
        /// Both bounds are exclusive: a session that starts exactly at range.Since or range.To is
        /// left out. Results are sorted by start time, earliest first.
        /// </summary>
        public IEnumerable<ITimeStats> GetStatsBetween(DateRange range)
        {
            return Realm
                .All<TimeStats>()
                .Where(stats => stats.LocalStartTime > range.Since && stats.LocalStartTime < range.To)
                .OrderBy(x => x.LocalStartTime);
        }

        public void Clear()
        {
            Clear<TimeStats>();
        }

        /// <summary>
        /// UtcOffsetHours is the offset truncated to whole hours: for +05:30, TotalHours is 5.5 and
        /// 5 is stored.
        /// </summary>
        public ITimeStats Create(DateTimeOffset startDate, int lengthInSeconds)
        {
            var stats = new TimeStats
            {
                LocalStartTime = startDate,
                UtcOffsetHours = (int) startDate.Offset.TotalHours,
                LengthInSeconds = lengthInSeconds
            };

            // The record is added before being returned, so callers get a managed object whose
            // Update methods can write.
            Write(() => { Realm.Add(stats); });

            return stats;
        }

        /// <summary>
        /// WasListen is set to the same value as IsAudio. If no publication has publicationId, the
        /// record is still stored, just with no publication linked.
        /// </summary>
        public ITimeStats Create(DateTimeOffset startDate, int lengthInSeconds, bool isAudio, Guid publicationId)
        {
            var stats = new TimeStats
            {
                LocalStartTime = startDate,
                UtcOffsetHours = (int) startDate.Offset.TotalHours,
                LengthInSeconds = lengthInSeconds,
                IsAudio = isAudio,
                WasListen = isAudio,
            };

            Write(() =>
            {
                Realm.Add(stats);

                var publication = Realm.FindOrNone<Publication>(publicationId);
                publication.MatchSome(p => { stats.PublicationValue = p; });
            });

            return stats;
        }

        /// <summary>
        /// Marks every stored record as sent, finished or not, unlike GetNotSendStats, which only
        /// returns finished ones.
        /// </summary>
        public void MarkAllAsSend()
        {
            Write(() =>
            {
                var statsObjects = Realm.All<TimeStats>();
                foreach (var stats in statsObjects)
                {
                    stats.MarkAsSent();
                }
            });
        }
    }
}
