using System;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.UI;

/// <summary>
/// The app's layout sizes for the screen in one orientation. Init sets them for the orientation
/// the app starts in; until then Instance takes the orientation service's current one.
/// </summary>
public class LayoutInfo : ILayoutInfo
{
    private static LayoutInfo _instance;

    /// <summary>
    /// A screen whose shorter side is this wide or wider is a tablet's.
    /// </summary>
    private const double TabletShorterSide = 600;

    /// <summary>
    /// Width to height of a dashboard panel.
    /// </summary>
    private const double DashboardPanelAspectRatio = 1.6;

    /// <summary>
    /// Space beside the dashboard panels (as the dashboard pads them: phones 20, tablets 40).
    /// </summary>
    private readonly double _dashboardPanelSideSpace;

    /// <summary>
    /// Covers side by side in a row of the shelf's grid (a list row's cover is half as wide).
    /// </summary>
    private const int GridColumns = 3;

    private readonly double _pixelRatio;

    private LayoutInfo(IScreenInfo screenInfo, ViewportOrientation orientation)
    {
        var size = screenInfo.ScaledSize;
        // The screen's shorter side is its width in portrait, the longer one in landscape.
        ScreenWidth = orientation == ViewportOrientation.Portrait
            ? Math.Min(size.Width, size.Height)
            : Math.Max(size.Width, size.Height);
        _dashboardPanelSideSpace = Math.Min(size.Width, size.Height) >= TabletShorterSide ? 40 : 20;
        _pixelRatio = screenInfo.PixelRatio;
    }

    public static LayoutInfo Instance =>
        _instance ??= new LayoutInfo(IoCContainer.Instance.Resolve<IScreenInfo>(),
            IoCContainer.Instance.Resolve<IAppOrientationService>().CurrentOrientation);

    /// <summary>
    /// Width of the screen in device-independent units.
    /// </summary>
    public double ScreenWidth { get; }

    /// <summary>
    /// A dashboard panel fills the screen's width but the space on either side, e.g. 320 on a 360
    /// wide phone.
    /// </summary>
    public double DashboardPanelMaxWidth => ScreenWidth - 2 * _dashboardPanelSideSpace;

    public double DashboardPanelMaxHeight => DashboardPanelMaxWidth / DashboardPanelAspectRatio;

    /// <summary>
    /// Half the side space between two panels, so the next panel shows at the edge.
    /// </summary>
    public double DashboardPanelSpacing => _dashboardPanelSideSpace / 2;

    /// <summary>
    /// The widest cover the app draws, the player's, spans the screen but the side space, in
    /// pixels: the server is asked for covers that wide and larger ones are scaled down to it.
    /// </summary>
    public double CoverMaxWidth => ScreenWidth - 2 * _dashboardPanelSideSpace;

    public int CoverMaxWidthPx => Pixels(ScreenWidth - 2 * _dashboardPanelSideSpace);

    public int PlaybackCoverWidthPx => CoverMaxWidthPx;

    /// <summary>
    /// The shelf grid's covers share that width, e.g. 106 dp each on a 360 dp wide phone (in pixels).
    /// </summary>
    public int GridCoverWidth => Pixels((ScreenWidth - 2 * _dashboardPanelSideSpace) / GridColumns);

    public int ListCoverWidth => GridCoverWidth / 2;

    private int Pixels(double deviceIndependentUnits) => (int)Math.Round(deviceIndependentUnits * _pixelRatio);

    public static void Init(ViewportOrientation orientation)
    {
        _instance = new LayoutInfo(IoCContainer.Instance.Resolve<IScreenInfo>(), orientation);
    }
}
