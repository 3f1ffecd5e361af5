using Microsoft.Maui.Graphics;

namespace Ralmetra.Theme
{
    /// <summary>
    /// The colors a shelf or result list takes from the theme, as one value.
    /// </summary>
    public sealed class ListTheme
    {
        public ListTheme(Color background, Color primaryText, Color secondaryText, Color separator)
        {
            Background = background;
            PrimaryText = primaryText;
            SecondaryText = secondaryText;
            Separator = separator;
        }

        public Color Background { get; }
        public Color PrimaryText { get; }
        public Color SecondaryText { get; }
        public Color Separator { get; }
    }
}
