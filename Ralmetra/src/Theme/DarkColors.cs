using Microsoft.Maui.Graphics;

namespace Ralmetra.Theme
{
    /// <summary>
    /// The colors of the dark theme (AppTheme.Current and the XAML's AppThemeBinding read them).
    /// </summary>
    public static class DarkColors
    {
        public static readonly Color PageBackground = Color.FromArgb("#121212");
        public static readonly Color PageBackgroundAlternative = Color.FromArgb("#1E1E1E");
        public static readonly Color ToolbarColor = Color.FromArgb("#1E1E1E");
        public static readonly Color ToolbarTextColor = Color.FromArgb("#FFFFFF");
        public static readonly Color OptionsBackground = Color.FromArgb("#2A2A2A");
        public static readonly Color DialogBackground = Color.FromArgb("#2A2A2A");
        public static readonly Color PrimaryLabelTextColor = Color.FromArgb("#FFFFFF");
        public static readonly Color SecondaryLabelTextColor = Color.FromArgb("#B3B3B3");
        public static readonly Color VeryLightLabelTextColor = Color.FromArgb("#757575");
        public static readonly Color HighContrastLabelTextColor = Color.FromArgb("#FFFFFF");
        public static readonly Color SpanTextColor = Color.FromArgb("#02C28D");
        public static readonly Color SeparatorLineColor = Color.FromArgb("#3A3A3A");
        public static readonly Color DarkOverlayBackground = Color.FromArgb("#99000000");
        public static readonly Color ActivityIndicatorColor = Color.FromArgb("#FFFFFF");
        public static readonly Color RoundedButtonShadow = Color.FromArgb("#66000000");
        public static readonly Color RoundedButtonBackground = Color.FromArgb("#2A2A2A");
        public static readonly Color NeutralButtonTextColor = Color.FromArgb("#FFFFFF");
        public static readonly Color NeutralButtonBorderColor = Color.FromArgb("#757575");
        public static readonly Color OnBoardingTextColor = Color.FromArgb("#FFFFFF");
        public static readonly Color OnBoardingBackgroundColor = Color.FromArgb("#02825E");
        public static readonly Color OnBoardingHighlightColor = Color.FromArgb("#FCCB05");
        public static readonly Color NoResultsAssetColor = Color.FromArgb("#616161");
        public static readonly Color StatsPanelTintColor = Color.FromArgb("#02C28D");
        public static readonly Color StatsPanelBackgroundColor = Color.FromArgb("#1E1E1E");
        public static readonly Color StatsPanelDisabledChartColor = Color.FromArgb("#3A3A3A");
        public static readonly Color StatsPanelTextColor = Color.FromArgb("#FFFFFF");
        public static readonly Color BottomTabBarBackground = Color.FromArgb("#1E1E1E");
        public static readonly Color PlayerDarkOverlayColor = Color.FromArgb("#CC000000");
        public static readonly Color PlayerLightOverlayColor = Color.FromArgb("#1AFFFFFF");
        public static readonly Color ImageButtonTintColor = Color.FromArgb("#FFFFFF");
        public static readonly Color ImageColor = Color.FromArgb("#B3B3B3");
        public static readonly Color DownloadButtonFinishedStrokeColor = Color.FromArgb("#02C28D");
        public static readonly Color DownloadButtonUnfinishedStrokeColor = Color.FromArgb("#616161");
        public static readonly Color DownloadButtonIconColor = Color.FromArgb("#FFFFFF");
        public static readonly Color DownloadButtonBackgroundColor = Color.FromArgb("#2A2A2A");
        public static readonly Color DownloadButtonTintColor = Color.FromArgb("#02C28D");
        public static readonly Color RalmetraGreenButtonTextColor = Color.FromArgb("#FFFFFF");
        public static readonly Color SubMenuLabelTextColor = Color.FromArgb("#E0E0E0");
        public static readonly Color TocTimeLabel = Color.FromArgb("#8A8A8A");
        public static readonly Color TocPreviousItem = Color.FromArgb("#757575");
        public static readonly Color TocNextItem = Color.FromArgb("#FFFFFF");
        public static readonly Color TocInactiveTabColor = Color.FromArgb("#757575");
        public static readonly Color ViewerBackground = Color.FromArgb("#000000");
        public static readonly Color ViewerAssetColor = Color.FromArgb("#E0E0E0");
        public static readonly Color ViewerMenuBoxColor = Color.FromArgb("#1E1E1E");
        public static readonly Color ViewerLabelTextColor = Color.FromArgb("#E0E0E0");
        public static readonly Color ViewerDisabledLabelTextColor = Color.FromArgb("#616161");
        public static readonly Color ViewerSlider = Color.FromArgb("#02C28D");
    }
}
