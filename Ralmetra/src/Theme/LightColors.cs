using Microsoft.Maui.Graphics;

namespace Ralmetra.Theme
{
    /// <summary>
    /// The colors of the light theme (AppTheme.Current and the XAML's AppThemeBinding read them).
    /// </summary>
    public static class LightColors
    {
        public static readonly Color PageBackground = Color.FromArgb("#FFFFFF");
        public static readonly Color PageBackgroundAlternative = Color.FromArgb("#F5F5F5");
        public static readonly Color ToolbarColor = Color.FromArgb("#FFFFFF");
        public static readonly Color ToolbarTextColor = Color.FromArgb("#212121");
        public static readonly Color OptionsBackground = Color.FromArgb("#FFFFFF");
        public static readonly Color DialogBackground = Color.FromArgb("#FFFFFF");
        public static readonly Color PrimaryLabelTextColor = Color.FromArgb("#212121");
        public static readonly Color SecondaryLabelTextColor = Color.FromArgb("#757575");
        public static readonly Color VeryLightLabelTextColor = Color.FromArgb("#BDBDBD");
        public static readonly Color HighContrastLabelTextColor = Color.FromArgb("#000000");
        public static readonly Color SpanTextColor = Color.FromArgb("#02A276");
        public static readonly Color SeparatorLineColor = Color.FromArgb("#E0E0E0");
        public static readonly Color DarkOverlayBackground = Color.FromArgb("#66000000");
        public static readonly Color ActivityIndicatorColor = Color.FromArgb("#02A276");
        public static readonly Color RoundedButtonShadow = Color.FromArgb("#33000000");
        public static readonly Color RoundedButtonBackground = Color.FromArgb("#FFFFFF");
        public static readonly Color NeutralButtonTextColor = Color.FromArgb("#212121");
        public static readonly Color NeutralButtonBorderColor = Color.FromArgb("#BDBDBD");
        public static readonly Color OnBoardingTextColor = Color.FromArgb("#FFFFFF");
        public static readonly Color OnBoardingBackgroundColor = Color.FromArgb("#02A276");
        public static readonly Color OnBoardingHighlightColor = Color.FromArgb("#FCCB05");
        public static readonly Color NoResultsAssetColor = Color.FromArgb("#BDBDBD");
        public static readonly Color StatsPanelTintColor = Color.FromArgb("#02A276");
        public static readonly Color StatsPanelBackgroundColor = Color.FromArgb("#F5F5F5");
        public static readonly Color StatsPanelDisabledChartColor = Color.FromArgb("#E0E0E0");
        public static readonly Color StatsPanelTextColor = Color.FromArgb("#212121");
        public static readonly Color BottomTabBarBackground = Color.FromArgb("#FFFFFF");
        public static readonly Color PlayerDarkOverlayColor = Color.FromArgb("#99000000");
        public static readonly Color PlayerLightOverlayColor = Color.FromArgb("#33FFFFFF");
        public static readonly Color ImageButtonTintColor = Color.FromArgb("#212121");
        public static readonly Color ImageColor = Color.FromArgb("#757575");
        public static readonly Color DownloadButtonFinishedStrokeColor = Color.FromArgb("#02A276");
        public static readonly Color DownloadButtonUnfinishedStrokeColor = Color.FromArgb("#BDBDBD");
        public static readonly Color DownloadButtonIconColor = Color.FromArgb("#02A276");
        public static readonly Color DownloadButtonBackgroundColor = Color.FromArgb("#FFFFFF");
        public static readonly Color DownloadButtonTintColor = Color.FromArgb("#02A276");
        public static readonly Color RalmetraGreenButtonTextColor = Color.FromArgb("#FFFFFF");
        public static readonly Color SubMenuLabelTextColor = Color.FromArgb("#424242");
        public static readonly Color TocTimeLabel = Color.FromArgb("#9E9E9E");
        public static readonly Color TocPreviousItem = Color.FromArgb("#9E9E9E");
        public static readonly Color TocNextItem = Color.FromArgb("#212121");
        public static readonly Color TocInactiveTabColor = Color.FromArgb("#9E9E9E");
        public static readonly Color ViewerBackground = Color.FromArgb("#FFFFFF");
        public static readonly Color ViewerAssetColor = Color.FromArgb("#424242");
        public static readonly Color ViewerMenuBoxColor = Color.FromArgb("#F5F5F5");
        public static readonly Color ViewerLabelTextColor = Color.FromArgb("#212121");
        public static readonly Color ViewerDisabledLabelTextColor = Color.FromArgb("#BDBDBD");
        public static readonly Color ViewerSlider = Color.FromArgb("#02A276");
    }
}
