/*
 * Loads every row of the Text_Fragment table into a list of fragment DTOs. Read runs one select
 * over all columns and builds a name-to-ordinal map from the result set. It then fills each DTO
 * field by looking up its column in that map, so the whole table is in memory before the command
 * and reader are disposed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralmetra.Mobile.LegacyDB.Models;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Reads every stored bookmark and note row so it can be carried over.
    /// </summary>
    public class TextFragmentReader : BaseLegacyDbReader<IEnumerable<TextFragmentDto>>
    {
        public override string TableName => "Text_Fragment";

        protected override IEnumerable<TextFragmentDto> Read(SqliteConnection connection)
        {
            // A list is filled rather than yielded because the reader is closed when the using
            // blocks end. An empty table returns an empty list.
            var textFragmentTable = new List<TextFragmentDto>();

            using (var command = new SqliteCommand($"select * from {TableName}", connection))
            using (var reader = command.ExecuteReader())
            {
                // Maps column names to ordinals once per query, so later lookups can skip columns
                // that an older schema lacks.
                var columns = new ReadOnlyDictionary<string, int>(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName));

                while (reader.Read())
                {
                    // Column names are matched with the dictionary's default case-sensitive
                    // comparer, so the names here must match the case SQLite reports. The guid
                    // value goes through Guid.Parse, which throws on null or a malformed string
                    // and aborts the read of the whole table.
                    var textFragment = new TextFragmentDto
                    {
                        VersionId = reader.GetValueIfColumnExists<int>(columns, "id_version"),
                        Name = reader.GetValueIfColumnExists<string>(columns, "name"),
                        RemoteId = System.Guid.Parse(reader.GetValueIfColumnExists<string>(columns, "guid")),
                        EditTime = reader.GetValueIfColumnExists<long>(columns, "version"),
                        LastSyncTime = reader.GetValueOrNullIfColumnExists<long>(columns, "last_sync_version"),
                        TextStart = reader.GetValueIfColumnExists<long>(columns, "text_start"),
                        TextLength = reader.GetValueIfColumnExists<long>(columns, "text_length"),
                        Content = reader.GetValueIfColumnExists<string>(columns, "content"),
                        IsBookmark = reader.GetValueIfColumnExists<bool>(columns, "is_bookmark"),
                        IsRemoved = reader.GetValueIfColumnExists<bool>(columns, "removed"),
                        CreatedDate = reader.GetValueIfColumnExists<System.DateTime>(columns, "date_created"),
                    };

                    textFragmentTable.Add(textFragment);
                }
            }

            return textFragmentTable;
        }
    }
}
