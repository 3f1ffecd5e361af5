using System.Collections;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A stack with one child per item of ItemsSource, each built from ItemTemplate (or the template
/// ItemTemplate selects, when it is a selector).
/// </summary>
public class ItemsStack : StackLayout
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsStack), null,
            propertyChanged: (b, _, v) => BindableLayout.SetItemsSource(b, (IEnumerable)v));

    public static readonly BindableProperty ItemTemplateProperty =
        BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsStack), null,
            propertyChanged: (b, _, v) =>
            {
                // A template selector goes to the layout as its selector, one template per item.
                if (v is DataTemplateSelector selector)
                    BindableLayout.SetItemTemplateSelector(b, selector);
                else
                    BindableLayout.SetItemTemplate(b, (DataTemplate)v);
            });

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
