using Microsoft.Maui.Graphics;

namespace Ralmetra.Theme
{
    /// <summary>
    /// Colors of the sleep-mode panel over the playback cover: the overlay, the cancel button and
    /// progress ring background, the clock image and the texts. Of the app's current theme unless
    /// given.
    /// </summary>
    public class SleepModeTheme
    {
        public SleepModeTheme(Color overlayColor, Color backgroundColor, Color imageColor, Color textColor)
        {
            OverlayColor = overlayColor;
            BackgroundColor = backgroundColor;
            ImageColor = imageColor;
            TextColor = textColor;
        }

        public static SleepModeTheme Of(IAppTheme theme) => new SleepModeTheme(
            theme.PlayerDarkOverlayColor, theme.RoundedButtonBackground, theme.ImageColor, theme.PrimaryLabelTextColor);

        public Color OverlayColor { get; }

        public Color BackgroundColor { get; }

        public Color ImageColor { get; }

        public Color TextColor { get; }
    }
}
