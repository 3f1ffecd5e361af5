using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralmetra.Mobile.LegacyDB.Models.Shelves;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Reads shelf membership rows, each linking a book version to a shelf id; a missing column
    /// yields 0.
    /// </summary>
    public class BookShelfItemReader : BaseLegacyDbReader<IEnumerable<BookShelfItemDto>>
    {
        public override string TableName { get; } = LegacyDbTables.BookShelfItem.ToString();

        protected override IEnumerable<BookShelfItemDto> Read(SqliteConnection connection)
        {
            var list = new List<BookShelfItemDto>();
            using (var cmd = new SqliteCommand($"select * from {TableName}", connection))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    var columns = new ReadOnlyDictionary<string, int>(Enumerable.Range(0, reader.FieldCount)
                                                                                .ToDictionary(reader.GetName, index => index));

                    while (reader.Read())
                    {
                        var row = new BookShelfItemDto
                        {
                            VersionId = reader.GetValueIfColumnExists(columns, "id_version", 0),
                            ShelfId = reader.GetValueIfColumnExists(columns, "id_shelf", 0)
                        };

                        list.Add(row);
                    }
                }
            }

            return list;
        }
    }
}
