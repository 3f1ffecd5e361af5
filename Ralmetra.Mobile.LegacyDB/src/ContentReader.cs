using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralmetra.Mobile.LegacyDB.Models.Publications;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Reads the downloaded file records for each book version, including size, download progress
    /// and optional MD5 hash.
    /// </summary>
    public class ContentReader : BaseLegacyDbReader<IEnumerable<ContentDto>>
    {
        public override string TableName { get; } = LegacyDbTables.Content.ToString();

        protected override IEnumerable<ContentDto> Read(SqliteConnection connection)
        {
            var list = new List<ContentDto>();
            using (var cmd = new SqliteCommand($"select * from {TableName}", connection))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    var columns = new ReadOnlyDictionary<string, int>(Enumerable.Range(0, reader.FieldCount)
                                                                                .ToDictionary(reader.GetName, index => index));

                    while (reader.Read())
                    {
                        var row = new ContentDto
                        {
                            VersionId = reader.GetValueIfColumnExists<int>(columns, "id_version"),
                            FileName = reader.GetValueIfColumnExists<string>(columns, "filename"),
                            Order = reader.GetValueIfColumnExists<int>(columns, "idx"),
                            Size = reader.GetValueIfColumnExists<int>(columns, "size"),
                            DownloadedSize = reader.GetValueIfColumnExists<int>(columns, "downloaded_size"),
                            Hash = reader.GetValueIfColumnExists<byte[]>(columns, "md5hash", null),
                            ContentType = (Common.Data.ContentType)reader.GetValueIfColumnExists<int>(columns, "content_type"),
                        };

                        list.Add(row);
                    }
                }
            }

            return list;
        }
    }
}
