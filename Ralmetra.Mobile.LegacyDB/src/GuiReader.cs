using System.Collections.ObjectModel;
using System.Linq;
using Mono.Data.Sqlite;
using Ralmetra.Mobile.LegacyDB.Models.Settings;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Reads the GUI settings from the first row of the "Gui" table, or returns null when the table
    /// has no rows.
    /// </summary>
    public class GuiReader : BaseLegacyDbReader<GuiDto>
    {
        public override string TableName => "Gui";

        protected override GuiDto Read(SqliteConnection connection)
        {
            using (var command = new SqliteCommand($"select * from {TableName}", connection))
            {
                using (var reader = command.ExecuteReader())
                {
                    var fieldNamesToIndices = new ReadOnlyDictionary<string, int>(Enumerable
                        .Range(0, reader.FieldCount)
                        .ToDictionary(reader.GetName, i => i));

                    if (!reader.Read())
                        return null;

                    return new GuiDto
                    {
                        RestoreFromTrashWithoutPrompt = reader.GetValueIfColumnExists(fieldNamesToIndices, "restore_from_trash_without_prompt", false),
                        ShowOnlyUnlimitedContentInCatalogue = reader.GetValueOrNullIfColumnExists<bool>(fieldNamesToIndices, "show_only_unlimited_content_in_catalogue"),
                        FontBold = reader.GetValueIfColumnExists(fieldNamesToIndices, "font_bold", false),
                        FontName = reader.GetValueIfColumnExists(fieldNamesToIndices, "font_name", GuiDto.DefaultFontName),
                        FontSize = reader.GetValueIfColumnExists(fieldNamesToIndices, "font_size", GuiDto.DefaultFontSize),
                        ShelfView = (Common.Data.ShelfViewType) reader.GetValueIfColumnExists(fieldNamesToIndices, "shelf_view", 1),
                    };
                }
            }
        }
    }
}
