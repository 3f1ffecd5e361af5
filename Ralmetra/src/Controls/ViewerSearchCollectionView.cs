using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// The list of the places the reader's search found; UseLightStyle tells its handler the rows
/// stand on a light background (day and sepia modes).
/// </summary>
public class ViewerSearchCollectionView : CollectionView
{
    public static readonly BindableProperty UseLightStyleProperty =
        BindableProperty.Create(nameof(UseLightStyle), typeof(bool), typeof(ViewerSearchCollectionView), true);

    public bool UseLightStyle
    {
        get => (bool)GetValue(UseLightStyleProperty);
        set => SetValue(UseLightStyleProperty, value);
    }
}
