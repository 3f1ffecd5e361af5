using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Ralmetra.Mobile.Common.Data;
using MauiAppTheme = Microsoft.Maui.ApplicationModel.AppTheme;

namespace Ralmetra.Theme
{
    /// <summary>
    /// The theme the app shows: Current gives the light or dark colors. ThemeFor applies the
    /// user's setting (System follows the device), ThemeFromSystemUi a change of the device's
    /// theme; both also set the application's theme, which the XAML's AppThemeBinding follows.
    /// </summary>
    public sealed class AppTheme : IAppTheme
    {
        private static readonly AppTheme Light = new AppTheme(true);
        private static readonly AppTheme Dark = new AppTheme(false);

        public static IAppTheme Current { get; private set; } = Light;

        public static void ThemeFor(UITheme theme)
        {
            var requested = theme switch
            {
                UITheme.Light => MauiAppTheme.Light,
                UITheme.Dark => MauiAppTheme.Dark,
                _ => MauiAppTheme.Unspecified,
            };
            if (Application.Current != null)
            {
                Application.Current.UserAppTheme = requested;
            }

            Current = (requested == MauiAppTheme.Unspecified ? Application.Current?.RequestedTheme ?? MauiAppTheme.Light : requested) == MauiAppTheme.Dark ? Dark : Light;
        }

        public static void ThemeFromSystemUi(MauiAppTheme systemTheme)
        {
            if (Application.Current != null)
            {
                Application.Current.UserAppTheme = MauiAppTheme.Unspecified;
            }

            Current = systemTheme == MauiAppTheme.Dark ? Dark : Light;
        }

        private AppTheme(bool isLight)
        {
            IsLight = isLight;
            ListTheme = new ListTheme(Pick(LightColors.PageBackground, DarkColors.PageBackground), PrimaryLabelTextColor, SecondaryLabelTextColor, SeparatorLineColor);
        }

        private Color Pick(Color light, Color dark) => IsLight ? light : dark;

        public bool IsLight { get; }
        public Color BottomTabBarBackground => Pick(LightColors.BottomTabBarBackground, DarkColors.BottomTabBarBackground);
        public Color PrimaryLabelTextColor => Pick(LightColors.PrimaryLabelTextColor, DarkColors.PrimaryLabelTextColor);
        public Color SecondaryLabelTextColor => Pick(LightColors.SecondaryLabelTextColor, DarkColors.SecondaryLabelTextColor);
        public Color StatsPanelDisabledChartColor => Pick(LightColors.StatsPanelDisabledChartColor, DarkColors.StatsPanelDisabledChartColor);
        public Color StatsPanelTextColor => Pick(LightColors.StatsPanelTextColor, DarkColors.StatsPanelTextColor);
        public Color PlayerDarkOverlayColor => Pick(LightColors.PlayerDarkOverlayColor, DarkColors.PlayerDarkOverlayColor);
        public Color PlayerLightOverlayColor => Pick(LightColors.PlayerLightOverlayColor, DarkColors.PlayerLightOverlayColor);
        public Color ImageButtonTintColor => Pick(LightColors.ImageButtonTintColor, DarkColors.ImageButtonTintColor);
        public Color DownloadButtonFinishedStrokeColor => Pick(LightColors.DownloadButtonFinishedStrokeColor, DarkColors.DownloadButtonFinishedStrokeColor);
        public Color DownloadButtonUnfinishedStrokeColor => Pick(LightColors.DownloadButtonUnfinishedStrokeColor, DarkColors.DownloadButtonUnfinishedStrokeColor);
        public Color DownloadButtonIconColor => Pick(LightColors.DownloadButtonIconColor, DarkColors.DownloadButtonIconColor);
        public Color DownloadButtonBackgroundColor => Pick(LightColors.DownloadButtonBackgroundColor, DarkColors.DownloadButtonBackgroundColor);
        public Color DownloadButtonTintColor => Pick(LightColors.DownloadButtonTintColor, DarkColors.DownloadButtonTintColor);
        public Color RoundedButtonBackground => Pick(LightColors.RoundedButtonBackground, DarkColors.RoundedButtonBackground);
        public Color SeparatorLineColor => Pick(LightColors.SeparatorLineColor, DarkColors.SeparatorLineColor);
        public Color GridSeparatorColor => SeparatorLineColor;
        public Color SwipeToRefreshBackgroundColor => PageBackgroundAlternativeColor;
        public Color NoPublicationImageColor => Pick(LightColors.NoResultsAssetColor, DarkColors.NoResultsAssetColor);
        public Color TrashIconColor => ImageButtonTintColor;
        public Color TrashButtonColor => Pick(Constants.Colors.LightTrashButtonColor, DarkColors.PageBackgroundAlternative);
        public Color DialogBackground => Pick(LightColors.DialogBackground, DarkColors.DialogBackground);
        public Color ImageColor => Pick(LightColors.ImageColor, DarkColors.ImageColor);
        public Color RalmetraGreenButtonTextColor => Pick(LightColors.RalmetraGreenButtonTextColor, DarkColors.RalmetraGreenButtonTextColor);
        public Color SubMenuLabelTextColor => Pick(LightColors.SubMenuLabelTextColor, DarkColors.SubMenuLabelTextColor);
        public ListTheme ListTheme { get; }
        public Color OnBoardingHighlightColor => Pick(LightColors.OnBoardingHighlightColor, DarkColors.OnBoardingHighlightColor);
        public Color OnBoardingTextColor => Pick(LightColors.OnBoardingTextColor, DarkColors.OnBoardingTextColor);
        public Color OnBoardingBackgroundColor => Pick(LightColors.OnBoardingBackgroundColor, DarkColors.OnBoardingBackgroundColor);
        public Color PageBackgroundAlternativeColor => Pick(LightColors.PageBackgroundAlternative, DarkColors.PageBackgroundAlternative);
        public Color TocTimeLabelColor => Pick(LightColors.TocTimeLabel, DarkColors.TocTimeLabel);
    }
}
