using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralmetra.Mobile.LegacyDB.Models.Publications;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Loads plain book records from the doc database's Document table.
    /// </summary>
    public class DocumentReader : BaseLegacyDbReader<IEnumerable<DocumentDto>>
    {
        public override string TableName { get; } = "Document";

        protected override IEnumerable<DocumentDto> Read(SqliteConnection connection)
        {
            var returnValue = new List<DocumentDto>();

            // Only rows with a positive id are read, so rows with an id of zero or below are never
            // migrated.
            using (var command = new SqliteCommand($"select * from {TableName} where id > 0", connection))
            {
                using (var reader = command.ExecuteReader())
                {
                    var fieldNamesToIndices = new ReadOnlyDictionary<string, int>(Enumerable
                        .Range(0, reader.FieldCount)
                        .ToDictionary(reader.GetName, i => i));

                    while (reader.Read())
                    {
                        // Columns missing from an older schema are read through
                        // GetValueIfColumnExists rather than failing on a missing name.
                        var document = new DocumentDto
                        {
                            RemoteId = reader.GetValueIfColumnExists<long>(fieldNamesToIndices,"id"),
                            Name = reader.GetValueIfColumnExists<string>(fieldNamesToIndices, "name"),
                            Author = reader.GetValueIfColumnExists<string>(fieldNamesToIndices, "author"),
                            IsImported = reader.GetValueIfColumnExists<bool>(fieldNamesToIndices, "is_imported")
                        };
                    
                        returnValue.Add(document);
                    }
                }
            }
          
            return returnValue;
        }
    }
}
