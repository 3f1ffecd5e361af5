using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralmetra.Mobile.LegacyDB.Models.Audio;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Reads every audio content row; columns missing from an older schema yield default values
    /// instead of failing.
    /// </summary>
    public class AudioContentReader : BaseLegacyDbReader<IEnumerable<AudioContentDto>>
    {
        public override string TableName { get; } = LegacyDbTables.AudioContent.ToString();

        protected override IEnumerable<AudioContentDto> Read(SqliteConnection connection)
        {
            var list = new List<AudioContentDto>();
            using (var cmd = new SqliteCommand($"select * from {TableName}", connection))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    // Maps each column name to its ordinal once per query so each field lookup can
                    // first check whether the column exists in this schema.
                    var columns = new ReadOnlyDictionary<string, int>(Enumerable.Range(0, reader.FieldCount)
                                                                                .ToDictionary(reader.GetName, index => index));

                    while (reader.Read())
                    {
                        var row = new AudioContentDto
                        {
                            AudiobookRemoteId = reader.GetValueIfColumnExists<long>(columns, "audioId"),
                            EbookRemoteId = reader.GetValueOrNullIfColumnExists<long>(columns, "ebookId"),
                            LectorName = reader.GetValueIfColumnExists<string>(columns, "lectorname"),
                            IsArtificial = reader.GetValueIfColumnExists<bool>(columns, "isartificial"),
                            NeedsGeneration = reader.GetValueIfColumnExists<bool>(columns, "needsgeneration"),
                            IsUnlimited = reader.GetValueIfColumnExists<bool>(columns, "isunlimited"),
                            Version = reader.GetValueIfColumnExists<long>(columns, "version"),
                            IsDefault = reader.GetValueIfColumnExists<bool>(columns, "isdefault"),
                            UserWasNotified = reader.GetValueIfColumnExists<bool>(columns, "userwasnotified"),
                            ForceManualUpdate = reader.GetValueIfColumnExists<bool>(columns, "forceManualUpdate"),
                            SynchrobookRequireNotification = reader.GetValueIfColumnExists<bool>(columns, "synchrobookRequireNotification"),
                            SynchrobookConflict = reader.GetValueIfColumnExists<bool>(columns, "synchrobookConfilict")
                        };

                        list.Add(row);
                    }
                }
            }

            return list;
        }
    }
}
