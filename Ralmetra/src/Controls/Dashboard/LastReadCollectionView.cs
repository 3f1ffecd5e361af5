using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Dashboard;

/// <summary>
/// The last read publications in a sideways collection (the iOS layout); Padding is the space
/// around them (the platform handler insets them).
/// </summary>
public class LastReadCollectionView : CollectionView
{
    public static readonly BindableProperty PaddingProperty =
        BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(LastReadCollectionView), default(Thickness));

    public LastReadCollectionView()
    {
        ItemsLayout = LinearItemsLayout.Horizontal;
    }

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }
}
