using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralmetra.Mobile.LegacyDB.Models.Audio;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Reads the audiobook chapter list, one row per chapter file, with default values for columns
    /// the old schema lacks.
    /// </summary>
    public class AudioTocReader : BaseLegacyDbReader<IEnumerable<AudioTocDto>>
    {
        public override string TableName { get; } = LegacyDbTables.AudiobookToc.ToString();

        protected override IEnumerable<AudioTocDto> Read(SqliteConnection connection)
        {
            var list = new List<AudioTocDto>();
            using (var cmd = new SqliteCommand($"select * from {TableName}", connection))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    // The column map is built before the first Read so it exists even when the
                    // table is empty, in which case an empty list is returned.
                    var columns = new ReadOnlyDictionary<string, int>(Enumerable.Range(0, reader.FieldCount)
                                                                                .ToDictionary(reader.GetName, index => index));

                    while (reader.Read())
                    {
                        var row = new AudioTocDto
                        {
                            AudiobookRemoteId = reader.GetValueIfColumnExists<long>(columns, "audioBookId"),
                            FileIndex = reader.GetValueIfColumnExists<int>(columns, "fileIndex"),
                            LocalFilePath = reader.GetValueIfColumnExists<string>(columns, "localFilePath"),
                            IsDownloaded = reader.GetValueIfColumnExists<bool>(columns, "isDownloaded"),
                            DownloadProgress = reader.GetValueIfColumnExists<int>(columns, "downloadProgress"),
                            TotalSeconds = reader.GetValueIfColumnExists<int>(columns, "totalSeconds"),
                            Title = reader.GetValueIfColumnExists<string>(columns, "title"),
                            Size = reader.GetValueIfColumnExists<long>(columns, "size")
                        };

                        list.Add(row);
                    }
                }
            }

            return list;
        }
    }
}
