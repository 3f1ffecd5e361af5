using Microsoft.Maui.Controls;
using Ralmetra.Dashboard.Panels;

namespace Ralmetra.Controls.Selectors;

/// <summary>
/// The reading statistics panel takes UserStatsTemplate; every other panel (trial, blocked, device
/// limit, need sync, info) is an info panel and takes SubscriptionInfoTemplate.
/// </summary>
public class DashboardPanelDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate UserStatsTemplate { get; set; }

    public DataTemplate SubscriptionInfoTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
        item is IUserStatsPanel ? UserStatsTemplate : SubscriptionInfoTemplate;
}
