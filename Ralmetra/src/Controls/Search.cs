using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A search field: Text is the query typed into it.
/// </summary>
public class Search : View
{
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(Search), null, BindingMode.TwoWay);

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
}
