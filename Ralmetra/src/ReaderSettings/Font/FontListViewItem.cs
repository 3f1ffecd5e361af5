using Ralmetra.Viewer.Font;

namespace Ralmetra.ReaderSettings.Font
{
    /// <summary>
    /// A font in the font list (its preview label shows the font's name in that font).
    /// </summary>
    public class FontListViewItem : SettingsListViewItem<ViewerFont>
    {
        public FontListViewItem(ViewerFont font)
            : base(font)
        {
        }
    }
}
