/*
 * Names the reader settings views: the main screen and four list screens.
 */
namespace Ralmetra.ReaderSettings
{
    public enum SettingsViewType
    {
        Main,
        Font,
        Margin,
        LineSpacing,
        TextAlignment
    }
}
