using Microsoft.Maui.Controls;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Controls.Behavior;

/// <summary>
/// The width of a dashboard panel's button row: one that fills the panel (on phones) keeps the
/// panel's width; one that keeps to its start (on tablets) takes half the panel's width.
/// </summary>
public class DashboardPanelButtonWidthBehavior : Behavior<View>
{
    protected override void OnAttachedTo(View bindable)
    {
        base.OnAttachedTo(bindable);
        if (bindable.HorizontalOptions.Alignment != LayoutAlignment.Fill)
        {
            bindable.WidthRequest = LayoutInfo.Instance.DashboardPanelMaxWidth / 2;
        }
    }
}
