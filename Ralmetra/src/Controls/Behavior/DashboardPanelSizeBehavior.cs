using Microsoft.Maui.Controls;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Controls.Behavior;

/// <summary>
/// Sizes a dashboard panel's outer view to the layout's panel size: the panel's width and height
/// (LayoutInfo's DashboardPanelMaxWidth/MaxHeight) and the margins around it, HorizontalMargin
/// across and VerticalMargin up and down, which the panel's own margin and shadow take.
/// </summary>
public class DashboardPanelSizeBehavior : Behavior<View>
{
    public double VerticalMargin { get; set; }

    public double HorizontalMargin { get; set; }

    protected override void OnAttachedTo(View bindable)
    {
        base.OnAttachedTo(bindable);
        bindable.WidthRequest = LayoutInfo.Instance.DashboardPanelMaxWidth + HorizontalMargin;
        bindable.HeightRequest = LayoutInfo.Instance.DashboardPanelMaxHeight + VerticalMargin;
    }
}
