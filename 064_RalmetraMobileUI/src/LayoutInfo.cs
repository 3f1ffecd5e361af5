using System;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.UI;

/// <summary>
/// The app's layout sizes for the screen in one orientation. Init sets them for the orientation
/// the app starts in; until then Instance takes the orientation service's current one.
/// </summary>
public class LayoutInfo
{
    private static LayoutInfo _instance;

    private LayoutInfo(IScreenInfo screenInfo, ViewportOrientation orientation)
    {
        var size = screenInfo.ScaledSize;
        // The screen's shorter side is its width in portrait, the longer one in landscape.
        ScreenWidth = orientation == ViewportOrientation.Portrait
            ? Math.Min(size.Width, size.Height)
            : Math.Max(size.Width, size.Height);
    }

    public static LayoutInfo Instance =>
        _instance ??= new LayoutInfo(IoCContainer.Instance.Resolve<IScreenInfo>(),
            IoCContainer.Instance.Resolve<IAppOrientationService>().CurrentOrientation);

    /// <summary>
    /// Width of the screen in device-independent units.
    /// </summary>
    public double ScreenWidth { get; }

    public static void Init(ViewportOrientation orientation)
    {
        _instance = new LayoutInfo(IoCContainer.Instance.Resolve<IScreenInfo>(), orientation);
    }
}
