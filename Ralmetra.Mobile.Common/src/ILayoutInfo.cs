namespace Ralmetra.Mobile.Common
{
    /// <summary>
    /// Sizes of the app's layout for the current screen: cover widths in pixels, and the dashboard
    /// panel width and spacing in device-independent units.
    /// </summary>
    public interface ILayoutInfo
    {
        int CoverMaxWidthPx { get; }
        int PlaybackCoverWidthPx { get; }
        int GridCoverWidth { get; }
        int ListCoverWidth { get; }
        double DashboardPanelMaxWidth { get; }
        double DashboardPanelSpacing { get; }
    }
}
