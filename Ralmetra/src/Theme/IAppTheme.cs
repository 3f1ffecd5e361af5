/*
 * Declares the app theme's colour palette, grouped by the screen area each colour serves. IsLight
 * gives the light or dark choice, and ListTheme carries list styling. Each colour is a read-only
 * Microsoft.Maui.Graphics Color, so a theme offers no way to change a single colour after it is
 * created.
 */
using Microsoft.Maui.Graphics;

namespace Ralmetra.Theme
{
    public interface IAppTheme
    {
        bool IsLight { get; }
        
        /// <summary>
        /// Tab bar background and the primary and secondary label colours.
        /// </summary>
        Color BottomTabBarBackground { get; }
        Color PrimaryLabelTextColor { get; }
        Color SecondaryLabelTextColor { get; }
        
        /// <summary>
        /// Statistics panel colours: the chart when disabled, and its text.
        /// </summary>
        Color StatsPanelDisabledChartColor { get; }
        Color StatsPanelTextColor { get; }
        
        /// <summary>
        /// Player overlays, one dark and one light.
        /// </summary>
        Color PlayerDarkOverlayColor { get; }
        Color PlayerLightOverlayColor { get; }
        
        Color ImageButtonTintColor { get; }

        /// <summary>
        /// Download button colours: stroke for finished and unfinished states, icon, background and
        /// tint.
        /// </summary>
        Color DownloadButtonFinishedStrokeColor { get; }
        Color DownloadButtonUnfinishedStrokeColor { get; }
        Color DownloadButtonIconColor { get; }
        Color DownloadButtonBackgroundColor { get; }
        Color DownloadButtonTintColor { get; }
        
        Color RoundedButtonBackground { get; }
        
        Color SeparatorLineColor { get; }

        /// <summary>
        /// The lines between the cells of a grid list, the pull-to-refresh circle's background, the
        /// picture of an empty shelf, and the trash row's icon and button.
        /// </summary>
        Color GridSeparatorColor { get; }
        Color SwipeToRefreshBackgroundColor { get; }
        Color NoPublicationImageColor { get; }
        Color TrashIconColor { get; }
        Color TrashButtonColor { get; }
        
        Color DialogBackground { get; }
        
        Color ImageColor { get; }
        Color RalmetraGreenButtonTextColor { get; }
        Color SubMenuLabelTextColor { get; }
        
        ListTheme ListTheme { get; }
        
        /// <summary>
        /// Onboarding colours: highlight, text and background.
        /// </summary>
        Color OnBoardingHighlightColor { get; }
        Color OnBoardingTextColor { get; }
        Color OnBoardingBackgroundColor { get; }

        Color PageBackgroundAlternativeColor { get; }

        Color TocTimeLabelColor { get; }
    }
}
