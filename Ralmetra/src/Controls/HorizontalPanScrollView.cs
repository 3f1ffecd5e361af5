using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A sideways scroll view over the dashboard panels; its platform handler snaps a pan or fling to
/// the next or previous panel (LayoutInfo's DashboardPanelMaxWidth plus DashboardPanelSpacing apart).
/// </summary>
public class HorizontalPanScrollView : ScrollView
{
}
