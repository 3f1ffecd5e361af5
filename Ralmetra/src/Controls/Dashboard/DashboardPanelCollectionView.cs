using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Dashboard;

/// <summary>
/// The dashboard panels in a sideways collection (the iOS layout), as high as PanelHeight; Padding
/// is the space around the panels (the platform handler insets them).
/// </summary>
public class DashboardPanelCollectionView : CollectionView
{
    public static readonly BindableProperty PanelHeightProperty =
        BindableProperty.Create(nameof(PanelHeight), typeof(double), typeof(DashboardPanelCollectionView), -1d,
            propertyChanged: (b, _, v) => ((DashboardPanelCollectionView)b).HeightRequest = (double)v);

    public static readonly BindableProperty PaddingProperty =
        BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(DashboardPanelCollectionView), default(Thickness));

    public DashboardPanelCollectionView()
    {
        ItemsLayout = LinearItemsLayout.Horizontal;
    }

    public double PanelHeight
    {
        get => (double)GetValue(PanelHeightProperty);
        set => SetValue(PanelHeightProperty, value);
    }

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }
}
