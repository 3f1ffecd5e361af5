/*
 * Builds a ViewerConfigDto from the key/value rows of the ViewerConfig table, using the one SQLite
 * connection passed to Read. Margins, brightness levels and line spacing are read as nullable
 * numbers with no default, while flags, orientation and mode each pass a typed default. Text
 * alignment is not set in the initializer and needs a second, conditional read afterwards.
 */
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
    public class ViewerConfigReader : BaseLegacyDbReader<ViewerConfigDto>
    {
        public override string TableName => "ViewerConfig";

        protected override ViewerConfigDto Read(SqliteConnection connection)
        {
            // Keys must match the stored names exactly, and they differ from the property names;
            // for example, "chpt_time" feeds ShowTimeTillChapterEnd.
            var config = new ViewerConfigDto
            {
                BottomMargin = connection.GetNullableKeyValueProperty<int>(TableName, "margin-bottom"),
                Brightness = connection.GetNullableKeyValueProperty<int>(TableName, "brightness"),
                TopMargin = connection.GetNullableKeyValueProperty<int>(TableName, "margin-top"),
                RightMargin = connection.GetNullableKeyValueProperty<int>(TableName, "margin-right"),
                BrightnessNight = connection.GetNullableKeyValueProperty<int>(TableName, "brightness-night"),
                ChangePagesByVolumeControls = connection.GetKeyValueProperty(TableName, "volume_ctrl", false),
                Orientation = connection.GetKeyValueProperty(TableName, "screen", ViewerOrientation.Portrait),
                LeftMargin = connection.GetNullableKeyValueProperty<int>(TableName, "margin-left"),
                Mode = connection.GetKeyValueProperty(TableName, "mode", ViewerMode.Day),
                ShowTimeTillChapterEnd = connection.GetKeyValueProperty(TableName, "chpt_time", false),
                ShowTitleBar = connection.GetKeyValueProperty(TableName, "title-bar", true),
                UseBackgroundGradient = connection.GetKeyValueProperty(TableName, "background-gradient", true),
                UsePublisherCss = connection.GetKeyValueProperty(TableName, "publishers-css", true),
                UseSystemBrightness = connection.GetKeyValueProperty(TableName, "system-birghtness", false),
                LineSpacing = connection.GetNullableKeyValueProperty<double>(TableName, "line-spacing"),
            };

            // The alignment is first read as raw text, with "ORIGINAL" as its default.
            var textAlignment = connection.GetKeyValueProperty(TableName, "align", "ORIGINAL");
            // If the text equals "ORIGINAL", the enum is set to Original without a second lookup.
            // Any other text triggers a second read of the same key typed as ViewerTextAlign,
            // again defaulting to Original.
            config.TextAlignment = textAlignment == "ORIGINAL" ? ViewerTextAlign.Original : connection.GetKeyValueProperty(TableName, "align", ViewerTextAlign.Original);

            return config;
        }
    }
}
