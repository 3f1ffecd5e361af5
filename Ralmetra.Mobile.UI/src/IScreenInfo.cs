/*
 * Declares screen metrics for layout: pixel ratio, raw and scaled sizes, status and navigation bar
 * dimensions and placement, paddings, font scale, and optional brightness and screen-off timeout.
 */
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Optional;

namespace Ralmetra.Mobile.UI;

public interface IScreenInfo
{
    double PixelRatio { get; }

    /// <summary>
    /// Write-only, and an Option, so callers can pass none rather than a brightness value.
    /// </summary>
    Option<double> Brightness { set; }

    double PortraitBottomNavigationBarHeight { get; }
    double LandscapeBottomNavigationBarHeight { get; }
    double CurrentBottomNavigationBarHeight { get; }
    double SideNavigationBarWidth { get; }
    double LeftPadding { get; }
    double RightPadding { get; }
        
    bool HasMovingNavigationBar { get; }
    bool IsNavigationBarOnBottom { get; }
    bool IsNavigationBarOnLeft { get; }

    bool HasFullscreenSupport { get; }

    Size Size { get; }
    Size ScaledSize { get; }

    Size ClientSize { get; }
    Size ScaledClientSize { get; }

    double StatusBarHeight { get; }
    int StatusBarHeightDp { get; }

    bool HasNavigationBar { get; }

    /// <summary>
    /// An Option, so implementations can report that no timeout value is available.
    /// </summary>
    Option<System.TimeSpan> ScreenOffTimeout { get; }

    double ContentFontScale { get; }

    Thickness ContentPadding { get; }

    /// <summary>
    /// These two members match the ones IFormsLayout declares, with the same names and types.
    /// </summary>
    Thickness FlatButtonMargin { get; }
    int FlatButtonHeightDp { get; }

    bool UseSystemPaddingInPopup { get; }
}
