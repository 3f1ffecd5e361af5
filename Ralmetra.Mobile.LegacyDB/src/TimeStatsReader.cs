/*
 * Loads every row of the TimeStats table into a list of time-record DTOs. Read selects all
 * columns, maps column names to ordinals once, then copies each row into a DTO through that map.
 * The list is complete before the reader is disposed and is returned as the result.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralmetra.Mobile.LegacyDB.Models.Publications;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Reads the reading and listening time records, one per row, including whether each has been
    /// sent.
    /// </summary>
    public class TimeStatsReader : BaseLegacyDbReader<IEnumerable<TimeStatsDto>>
    {
        public override string TableName => "TimeStats";

        protected override IEnumerable<TimeStatsDto> Read(SqliteConnection connection)
        {
            // The list is filled eagerly because the reader cannot be used once the using blocks
            // close. A table with no rows gives an empty list.
            var stats = new List<TimeStatsDto>();

            using (var command = new SqliteCommand($"select * from {TableName}", connection))
            using (var reader = command.ExecuteReader())
            {
                // Maps column names to ordinals once, before reading any rows, because every row
                // shares the same columns.
                var columns = new ReadOnlyDictionary<string, int>(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName));

                while (reader.Read())
                {
                    // Column and property names differ in places: length feeds ReadTimeSeconds,
                    // and read_range feeds SerializedRegions, which stays an unparsed string.
                    // Unlike the other fields, word_count, utc_offset and is_audio go through the
                    // nullable variant.
                    var stat = new TimeStatsDto
                    {
                        Id = reader.GetValueIfColumnExists<long>(columns, "id"),
                        LocalStartTime = reader.GetValueIfColumnExists<long>(columns, "local_start_time"),
                        ReadTimeSeconds = reader.GetValueIfColumnExists<int>(columns, "length"),
                        WordCount = reader.GetValueOrNullIfColumnExists<int>(columns, "word_count"),
                        Send = reader.GetValueIfColumnExists<bool>(columns, "send"),
                        SerializedRegions = reader.GetValueIfColumnExists<string>(columns, "read_range"),
                        UtcOffset = reader.GetValueOrNullIfColumnExists<int>(columns, "utc_offset"),
                        IsAudio = reader.GetValueOrNullIfColumnExists<bool>(columns, "is_audio"),
                        WasListen = reader.GetValueIfColumnExists<bool>(columns, "was_listen"),
                        VersionId = reader.GetValueIfColumnExists<long>(columns, "id_version"),
                        IsFinished = reader.GetValueIfColumnExists<bool>(columns, "is_finished")
                    };

                    stats.Add(stat);
                }
            }

            // Rows keep the order SQLite returns them in, because the query has no order by
            // clause.
            return stats;
        }
    }
}
