using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralmetra.Mobile.LegacyDB.Models.Shelves;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Reads only user-created shelves; the built-in shelves are filtered out in SQL by is_custom.
    /// </summary>
    public class BookShelfReader : BaseLegacyDbReader<IEnumerable<BookShelfDto>>
    {
        public override string TableName { get; } = LegacyDbTables.BookShelf.ToString();

        protected override IEnumerable<BookShelfDto> Read(SqliteConnection connection)
        {
            var list = new List<BookShelfDto>();
            using (var cmd = new SqliteCommand($"select * from {TableName} where is_custom == 1", connection))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    var columns = new ReadOnlyDictionary<string, int>(Enumerable.Range(0, reader.FieldCount)
                                                                                .ToDictionary(reader.GetName, index => index));

                    while (reader.Read())
                    {
                        var row = new BookShelfDto
                        {
                            Id = reader.GetValueIfColumnExists(columns, "id", 0L),
                            Name = reader.GetValueIfColumnExists<string>(columns, "name"),
                            EditTime = reader.GetValueIfColumnExists(columns, "version", 0L),
                            IsRemoved = reader.GetValueIfColumnExists(columns, "removed", false),
                            LastSyncTime = reader.GetValueOrNullIfColumnExists<long>(columns, "last_sync_version"),
                            LastSyncName = reader.GetValueIfColumnExists<string>(columns, "last_sync_name")
                        };

                        list.Add(row);
                    }
                }
            }

            return list;
        }
    }
}
