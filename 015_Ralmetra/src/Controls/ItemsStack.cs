using System.Collections;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A stack with one child per item of ItemsSource, each built from ItemTemplate.
/// </summary>
public class ItemsStack : StackLayout
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsStack), null,
            propertyChanged: (b, _, v) => BindableLayout.SetItemsSource(b, (IEnumerable)v));

    public static readonly BindableProperty ItemTemplateProperty =
        BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsStack), null,
            propertyChanged: (b, _, v) => BindableLayout.SetItemTemplate(b, (DataTemplate)v));

    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public DataTemplate ItemTemplate
    {
        get => (DataTemplate)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }
}
