using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Optional;

namespace Ralmetra.Controls;

/// <summary>
/// An optional color from XAML or code: Some(Value), or None when no Value is given.
/// </summary>
[ContentProperty(nameof(Value))]
[AcceptEmptyServiceProvider]
public class ColorOptionMarkupExtension : IMarkupExtension<Option<Color>>
{
    public Color Value { get; set; }

    public Option<Color> ProvideValue(IServiceProvider serviceProvider) => Value.SomeNotNull();

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
