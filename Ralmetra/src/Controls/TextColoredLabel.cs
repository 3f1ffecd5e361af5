using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// A label whose text takes EnabledTextColor while it is enabled and DisabledTextColor while not.
/// </summary>
public class TextColoredLabel : Microsoft.Maui.Controls.Label
{
    public static readonly BindableProperty EnabledTextColorProperty =
        BindableProperty.Create(nameof(EnabledTextColor), typeof(Color), typeof(TextColoredLabel), null, propertyChanged: (b, _, _) => ((TextColoredLabel)b).UpdateTextColor());

    public static readonly BindableProperty DisabledTextColorProperty =
        BindableProperty.Create(nameof(DisabledTextColor), typeof(Color), typeof(TextColoredLabel), null, propertyChanged: (b, _, _) => ((TextColoredLabel)b).UpdateTextColor());

    public TextColoredLabel()
    {
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == IsEnabledProperty.PropertyName)
            {
                UpdateTextColor();
            }
        };
    }

    public Color EnabledTextColor
    {
        get => (Color)GetValue(EnabledTextColorProperty);
        set => SetValue(EnabledTextColorProperty, value);
    }

    public Color DisabledTextColor
    {
        get => (Color)GetValue(DisabledTextColorProperty);
        set => SetValue(DisabledTextColorProperty, value);
    }

    private void UpdateTextColor() => TextColor = IsEnabled ? EnabledTextColor : DisabledTextColor;
}
