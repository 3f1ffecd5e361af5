/*
 * Queries and maintains the TimeStats table, where each row is one session with its start stored
 * as local DateTime ticks and its length in seconds. The aggregate methods take an optional lower
 * bound on start time and default to fifteen days back. They return 0 when SQL yields NULL because
 * nothing matched. Other methods flag rows as sent or finished, purge old rows, and load rows as
 * SqlTimeStatsInfo objects through readList. The last three queries also count the part of a
 * session that began before a cutoff but runs past it, by prorating its seconds and words.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    internal class SqlTimeStatsMapping : ITimeStatsMapping, IStatsCacheRetriever
    {
        public int TodayReadTime
        {
            get
            {
                DateTime yesterday = DateTime.Now.Subtract(TimeSpan.FromDays(1));
                // The bound is the last second of yesterday, not midnight today. At 14:00 it is
                // 23:59:59 the day before, so sessions starting in that final second count along
                // with every session started since.
                DateTime endTime = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);

                return TotalReadTime(endTime);
            }
        }

        public int TotalReadTime(DateTime? since)
        {
            if (!since.HasValue)
            {
                // With no bound, only sessions that started within the last fifteen days are
                // considered; the other aggregate methods use the same default.
                since = DateTime.Now.Subtract(new TimeSpan(15, 0, 0, 0));
            }

            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"SELECT Sum(length)
                                         FROM TimeStats
                                         WHERE local_start_time >= :yesterday";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":yesterday", since.Value.Ticks));

                // Sum over zero matching rows is NULL, which is returned as 0.
                int? ticks = SqlDatabase.getValueNullable<int>(comm.ExecuteScalar());

                return ticks.HasValue ? ticks.Value : 0;
            }
        }

        public int AvarageReadTime(DateTime? since)
        {
            if (!since.HasValue)
            {
                since = DateTime.Now.Subtract(new TimeSpan(15, 0, 0, 0));
            }

            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // avg skips rows whose length is NULL; when no rows match, the NULL result is
                // returned as 0.
                comm.CommandText = @"SELECT avg(length)
                                         FROM TimeStats
                                         WHERE local_start_time >= :yesterday";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":yesterday", since.Value.Ticks));

                int? ticks = SqlDatabase.getValueNullable<int>(comm.ExecuteScalar());

                return ticks.HasValue ? ticks.Value : 0;
            }
        }

        public int AvarageWordCount(DateTime? since)
        {
            if (!since.HasValue)
            {
                since = DateTime.Now.Subtract(new TimeSpan(15, 0, 0, 0));
            }

            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // Rows with a NULL word_count are left out of the average, not counted as zero.
                comm.CommandText = @"SELECT avg(word_count)
                                         FROM TimeStats
                                         WHERE local_start_time >= :yesterday";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":yesterday", since.Value.Ticks));

                int? words = SqlDatabase.getValueNullable<int>(comm.ExecuteScalar());

                return words.HasValue ? words.Value : 0;
            }
        }

        public int TotalWordCount(DateTime? since)
        {
            if (!since.HasValue)
            {
                since = DateTime.Now.Subtract(new TimeSpan(15, 0, 0, 0));
            }

            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // NULL word counts add nothing, and an empty match gives 0.
                comm.CommandText = @"SELECT sum(word_count)
                                         FROM TimeStats
                                         WHERE local_start_time >= :yesterday";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":yesterday", since.Value.Ticks));

                int? total = SqlDatabase.getValueNullable<int>(comm.ExecuteScalar());

                return total.HasValue ? total.Value : 0;
            }
        }

        public int BookReadCount(DateTime? since)
        {
            if (!since.HasValue)
            {
                since = DateTime.Now.Subtract(new TimeSpan(15, 0, 0, 0));
            }

            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // Counts distinct versions with any session since the bound, so several sessions
                // on one version count once.
                comm.CommandText = @"SELECT Count(Distinct(id_version))
                                    FROM TimeStats
                                    WHERE local_start_time >= :yesterday";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":yesterday", since.Value.Ticks));

                int? cnt = SqlDatabase.getValueNullable<int>(comm.ExecuteScalar());

                return cnt.HasValue ? cnt.Value : 0;
            }
        }

        public void clearStats(long? versionId)
        {
            // The cutoff is fifteen days before now, the same span as the aggregates' default
            // window. Only rows that started before it are deleted.
            DateTime yesterday = DateTime.Now.Subtract(new TimeSpan(15, 0, 0, 0));
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"DELETE FROM TimeStats WHERE local_start_time < :since";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":since", yesterday.Ticks));

                if (versionId != null)
                {
                    // With a version id, the deletion is narrowed to that version's old rows;
                    // without one, old rows of all versions are removed.
                    comm.CommandText += " and id_version = :verId";
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":verId", versionId.Value));
                }

                comm.ExecuteNonQuery();
            }
        }

        public void markAllAsSend()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // Flags every row in the table as sent, with no filter.
                comm.CommandText = @"UPDATE TimeStats SET send = 1;";

                comm.ExecuteNonQuery();
            }
        }

        public void markVersionStatsAsSend(long versionId)
        {

            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"UPDATE TimeStats SET send = 1 WHERE id_version = :ver;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", versionId));

                comm.ExecuteNonQuery();
            }
        }

        public List<TimeStatsInfo> getStatsForExport(VersionInfo ver)
        {
            if (ver == null)
            {
                return new List<TimeStatsInfo>();
            }

            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // Exports only this version's rows still flagged as unsent, whether finished or
                // not, unlike GetNotSendStats.
                comm.CommandText = @"SELECT * FROM TimeStats WHERE id_version = :ver AND send = 0;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", ver.Id));

                return readList(comm);
            }
        }

        public IEnumerable<TimeStatsInfo> GetNotSendStats()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // Rows need both send = 0 and is_finished = 1. A session is offered only after
                // MarkSessionFinished or a save with IsFinished set.
                comm.CommandText = @"SELECT * FROM TimeStats WHERE  send = 0 and is_finished = 1;";

                // readList fills a List before the command is disposed, so the returned sequence
                // does not depend on the open reader.
                return readList(comm);
            }
        }

        public void MarkStatAsSend(long statsId)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"UPDATE TimeStats SET send = 1 WHERE id = :statsId;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":statsId", statsId));

                comm.ExecuteNonQuery();
            }
        }

        public void MarkStatsAsSend(IEnumerable<long> statsIds)
        {
            var ids = statsIds.ToList();
            // An empty id list returns without running any statement.
            if (!ids.Any())
                return;

            // The ids are written into the SQL text; for ids 3 and 7 it reads UPDATE TimeStats SET
            // send = 1 WHERE id in(3, 7);
            StringBuilder sb = new StringBuilder("UPDATE TimeStats SET send = 1 WHERE id in(");
            sb.Append(String.Join(", ", ids.ToArray()));
            sb.Append(");");
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = sb.ToString();

                comm.ExecuteNonQuery();
            }
        }

        public void MarkSessionFinished()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // Closes every open session at once. Rows still unsent then become visible to
                // GetNotSendStats.
                comm.CommandText = @"UPDATE TimeStats SET is_finished = 1 WHERE is_finished = 0;";

                comm.ExecuteNonQuery();
            }
        }

        public List<TimeStatsInfo> getStats(VersionInfo ver, DateTime? lastSync)
        {
            if (ver == null)
            {
                return new List<TimeStatsInfo>();
            }

            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"SELECT * FROM TimeStats WHERE id_version = :ver";
                if (lastSync != null)
                {
                    // The comparison is strict, so a session starting exactly at the lastSync tick
                    // is left out.
                    comm.CommandText += " AND local_start_time > :date";
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":date", lastSync.Value.Ticks));
                }

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", ver.Id));

                return readList(comm);
            }
        }

        public TimeStatsInfo GetStatsInfo(long id)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"SELECT * FROM TimeStats WHERE id = :id";

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));
                using (IDataReader reader = comm.ExecuteReader())
                {
                    // Returns on the first row; if the id matches nothing, the loop never runs and
                    // null is returned.
                    while (reader.Read())
                    {
                        return new SqlTimeStatsInfo(reader);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs the prepared command and wraps each row in a SqlTimeStatsInfo, whose row
        /// constructor reads the columns by name; an empty result gives an empty list.
        /// </summary>
        private List<TimeStatsInfo> readList(IDbCommand comm)
        {
            List<TimeStatsInfo> ret = new List<TimeStatsInfo>();
            using (IDataReader reader = comm.ExecuteReader())
            {
                while (reader.Read())
                {
                    ret.Add(new SqlTimeStatsInfo(reader));
                }
            }

            return ret;
        }

        public void UpdateTodayStats(TimeStatsInfo stats)
        {
            // Passes the object to the same shared cache that SqlTimeStatsInfo.save() updates.
            TimeStatsInfo.Cache.UpdateTodayData(stats);
        }

        public int GetReadSeconds(DateTime from, DateTime to)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // {0} is TimeSpan.TicksPerSecond, so length * {0} converts seconds to ticks, and a
                // session ends at local_start_time plus that. The outer sum takes the whole
                // lengths of sessions lying entirely between :start and :end. The scalar
                // subqueries add terms for sessions crossing :end or :start. Being an aggregate
                // without GROUP BY, the query yields one row even when nothing matches.
                comm.CommandText = String.Format(@"SELECT IFNULL(Sum(length), 0)
                                            --sum stats which start in range but end after it
                                           + (SELECT IFNULL(
                                                     Sum(local_start_time + (length - 1) * {0} - :end) / {0}, 0)
                                              From TimeStats
                                              WHERE local_start_time >= :start
                                                and local_start_time <= :end
                                                and local_start_time + length * {0} > :end)
                                            --sum stats which end in range but start before it
                                           + (SELECT IFNULL(
                                                     Sum(local_start_time + (length) * {0} - :start) / {0}, 0)
                                              From TimeStats
                                              WHERE local_start_time < :start
                                                and local_start_time + length * {0} > :start)
                                         FROM TimeStats
                                         WHERE local_start_time >= :start
                                            and local_start_time <= :end
                                            and local_start_time + length * {0} <= :end", TimeSpan.TicksPerSecond);
                // A session that starts in range and runs past :end makes the first subquery add
                // start + (length − 1) s − end, in seconds: starting 10 s before :end with length
                // 30, it adds 19. A session that starts before :start and ends after it makes the
                // second subquery add its seconds past :start: starting 10 s before with length
                // 30, it adds 20.
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":start", from.Ticks));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":end", to.Ticks));

                // The tick differences are divided by ticks per second inside SQL, so the result
                // is in seconds.
                int? res = SqlDatabase.getValueNullable<int>(comm.ExecuteScalar());

                return res.HasValue ? res.Value : 0;
            }
        }

        public void GetAvgWordDataInLast8Days(out double wordTimeProduct, out double timeWeighted, out double timeSum)
        {
            DateTime yesterday = DateTime.Now.Subtract(TimeSpan.FromDays(7));
            // The cutoff is midnight at the start of the day seven days ago, so the window spans
            // those seven days plus today: eight calendar days.
            yesterday = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 00, 00, 00);

            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // The seconds of a session that fall after :start: its end in ticks minus :start,
                // divided by ticks per second.
                string add = String.Format("(local_start_time + length * {0} - :start) / {0}", TimeSpan.TicksPerSecond);
                // Each column sums sessions starting at or after :start, plus a term for sessions
                // that began before :start but end at or after it. pr sums length times word
                // count, scaling a straddling session's words by its in-window share. tw sums
                // length squared, using length times in-window seconds for straddlers. t sums
                // length, using only in-window seconds for straddlers. The cast to REAL keeps the
                // word share from being cut to an integer.
                comm.CommandText = String.Format(@"SELECT IFNULL(Sum(length * IFNULL(word_count, 0)), 0)
                                                        --take only part of word 
                                                        + IFNULL(
                                                         (SELECT IFNULL(Sum(length * (IFNULL(word_count, 0) * cast(({0}) as REAL) / length)), 0) 
                                                          From TimeStats
                                                          WHERE local_start_time < :start
                                                            and local_start_time + length * {1} >= :start), 0)  as pr, 
                                            IFNULL(Sum( length * IFNULL(length, 0)), 0)
                                                        --take only part of word 
                                                        + IFNULL(
                                                         (SELECT IFNULL(Sum(length * IFNULL({0}, 0)), 0) 
                                                          From TimeStats
                                                          WHERE local_start_time < :start
                                                            and local_start_time + length * {1} >= :start), 0) as tw,
                                            IFNULL(SUM(length), 0)
                                            + IFNULL(
                                               (SELECT IFNULL(Sum({0}), 0)                                            
                                               From TimeStats
                                               WHERE local_start_time < :start
                                                 and local_start_time + length * {1} >= :start), 0) as t 
                                         FROM TimeStats
                                         WHERE local_start_time >= :start", add, TimeSpan.TicksPerSecond);

                // Example: a session that began before :start with length 100, word count 50 and
                // 40 s after :start adds 100 × (50 × 40 / 100) = 2000 to pr, 100 × 40 = 4000 to tw
                // and 40 to t.
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":start", yesterday.Ticks));

                using (IDataReader reader = comm.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (!reader.Read())
                    {
                        // Raised when the reader yields no row, so the method never returns with
                        // its out values unassigned.
                        throw new InvalidOperationException(@"query for stats failed");
                    }

                    // Columns are read by position, in the order pr, tw, t.
                    wordTimeProduct = SqlDatabase.getValue<double>(reader[0]);
                    timeWeighted = SqlDatabase.getValue<double>(reader[1]);
                    timeSum = SqlDatabase.getValue<double>(reader[2]);
                }
            }
        }

        public void GetTodayData(out double todayTime, out double todayWords)
        {
            // The cutoff is local midnight at the start of today.
            DateTime startTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month
                                                , DateTime.Now.Day, 00, 00, 00);
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                string add = String.Format("(local_start_time + length * {0} - :start) / {0}", TimeSpan.TicksPerSecond);
                // Column pr sums word counts of sessions started today. For sessions begun before
                // midnight and ending after it, pr adds their words scaled by the share of their
                // length after midnight. Column t sums lengths, plus such sessions' seconds after
                // midnight. Example: a session started at 23:50 with length 1200 s and 60 words
                // gives 600 s and 60 × 600 / 1200 = 30 words.
                comm.CommandText = String.Format(@"SELECT IFNULL(Sum(IFNULL(word_count, 0)), 0)
                                                        --take only part of word 
                                                        + IFNULL(
                                                          (SELECT Sum(IFNULL(word_count, 0) * cast(({0}) as REAL) / length) 
                                                          From TimeStats
                                                          WHERE local_start_time < :start
                                                            and local_start_time + length * {1} >= :start), 0) as pr, 
                                            IFNULL(SUM(length), 0)
                                            + IFNULL(
                                              (SELECT Sum(IFNULL({0}, 0))
                                               From TimeStats
                                               WHERE local_start_time < :start
                                                 and local_start_time + length * {1} >= :start), 0) as t 
                                         FROM TimeStats
                                         WHERE local_start_time >= :start", add, TimeSpan.TicksPerSecond);

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":start", startTime.Ticks));

                using (IDataReader reader = comm.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (!reader.Read())
                    {
                        throw new InvalidOperationException(@"query for stats failed");
                    }

                    // The column order is words then time, the reverse of the out parameter order,
                    // so index 0 goes to todayWords.
                    todayWords = SqlDatabase.getValue<double>(reader[0]);
                    todayTime = SqlDatabase.getValue<double>(reader[1]);
                }
            }
        }
    }
}
