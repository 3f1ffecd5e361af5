/*
 * Holds one TimeStats row, a single session tied to a version id, and persists it. Read regions
 * are kept only in their serialized string form: the ReadRegions property parses that string on
 * each get and re-serializes it on set. An object built with the start-time constructor is new and
 * is inserted on its first save(). Its generated id is then read back, and later saves update a
 * limited set of columns. Every save ends by passing the object to the shared TimeStatsInfo cache,
 * so today's totals include it.
 */
using System;
using System.Data;
using Ralmetra.Core.Comm.Unlimited;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    internal sealed class SqlTimeStatsInfo : TimeStatsInfo
    {
        /// <summary>
        /// Serialized read regions exactly as stored in the read_range column; null or empty means
        /// no regions.
        /// </summary>
        private string _readRegionsStr;
        /// <summary>
        /// True until the first save() inserts the row; it decides between INSERT and UPDATE.
        /// </summary>
        private bool _isNew;

        public override IReadRegions ReadRegions
        {
            get
            {
                // Each get builds a fresh ReadRegions object, so changes to the returned object
                // are lost unless it is assigned back through the setter.
                if (string.IsNullOrEmpty(_readRegionsStr))
                {
                    return new ReadRegions();
                }

                var regions = new ReadRegions();
                regions.Parse(_readRegionsStr, false);
                return regions;
            }

            set
            {
                // Assigning null clears the stored string instead of storing an empty
                // serialization.
                _readRegionsStr = value != null ? value.Serialize() : null;
            }
        }

        public override string RegionsSerialized
        {
            get
            {
                return _readRegionsStr;
            }
        }

        internal SqlTimeStatsInfo(DateTime start, long versionId)
        {
            _isNew = true;
            VersionId = versionId;
            LocalStartTime = start;
            // The offset is the local zone's current offset cast to whole hours, which truncates
            // toward zero: a +5:30 zone is stored as 5 and a -3:30 zone as -3.
            UtcOffset = (int)DateTimeOffset.Now.Offset.TotalHours;
        }

        internal SqlTimeStatsInfo(IDataReader row)
        {
            Id = SqlDatabase.getValue<long>(row["id"]);
            // The start time is stored as DateTime ticks, so the number turns straight back into a
            // DateTime.
            LocalStartTime = new DateTime(SqlDatabase.getValue<long>(row["local_start_time"]));
            ReadTimeSeconds = SqlDatabase.getValue<int>(row["length"]);
            WordCount = SqlDatabase.getValueNullable<int>(row["word_count"]);
            _readRegionsStr = SqlDatabase.getValue<string>(row["read_range"]);
            UtcOffset = SqlDatabase.getValueNullable<int>(row["utc_offset"]);

            int? isAudio = SqlDatabase.getValueNullable<int>(row["is_audio"]);
            // is_audio may be NULL. Only a stored value of 1 counts as audio; NULL, 0 or any other
            // number gives false.
            IsAudio = isAudio != null && isAudio == 1;

            WasListen = SqlDatabase.getValue<bool>(row["was_listen"]);
            VersionId = SqlDatabase.getValue<long>(row["id_version"]);
            IsFinished = SqlDatabase.getValue<bool>(row["is_finished"]);
        }

        public override void save()
        {
            if (_isNew)
            {
                using (IDbCommand comm = SqlDocDb.Instance.getCommand())
                {
                    comm.CommandText = @"INSERT INTO TimeStats (id_version, local_start_time, length, word_count, read_range, utc_offset, is_audio, was_listen, is_finished)
                                     VALUES (:ver, :local, :len, :wc, :rr, :utc, :ia, :wl, :if);";
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", VersionId));
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":local", LocalStartTime.Ticks));
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":len", ReadTimeSeconds));
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":wc", WordCount));
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":rr", _readRegionsStr));
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":utc", UtcOffset));
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ia", IsAudio ? 1 : 0));
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":wl", WasListen));
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":if", IsFinished));

                    comm.ExecuteNonQuery();
                    // Parameters are cleared so that the id lookup carries only its own two
                    // values.
                    comm.Parameters.Clear();


                    // The generated id is found by version id plus start ticks, the pair just
                    // inserted. If another row of that version has the same start ticks,
                    // ExecuteScalar returns whichever row comes first.
                    comm.CommandText = @"SELECT id FROM TimeStats where id_version = :iv AND local_start_time = :lst";

                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":iv", VersionId));
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":lst", LocalStartTime.Ticks));

                    Id = SqlDatabase.getValue<long>(comm.ExecuteScalar());
                }
                // Marks the object as stored, so the next save() takes the UPDATE branch.
                _isNew = false;
            }
            else
            {
                using (IDbCommand comm = SqlDocDb.Instance.getCommand())
                {
                    // Only length, word count, read regions and the finished flag are rewritten.
                    // Version, start time, UTC offset and the audio and listen flags keep their
                    // inserted values.
                    comm.CommandText = @"UPDATE TimeStats SET length = :len, word_count = :wc, read_range = :rr, is_finished = :if
                          where id= :id;";

                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":len", ReadTimeSeconds));
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":wc", WordCount));
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":rr", _readRegionsStr));
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":if", IsFinished));
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", Id));

                    comm.ExecuteNonQuery();
                    comm.Parameters.Clear();
                }
            }

            // Runs after either branch, so the cache's today totals see both new and updated
            // sessions.
            Cache.UpdateTodayData(this);
        }
    }
}
