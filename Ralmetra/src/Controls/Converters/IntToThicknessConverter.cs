using System;
using System.Globalization;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// A number times ThicknessValue on the sides asked for (HasLeft, HasTop, HasRight, HasBottom); a
/// chapter's depth 3 with ThicknessValue 20 and HasLeft gives a left margin of 60.
/// </summary>
public class IntToThicknessConverter : IValueConverter
{
    public double ThicknessValue { get; set; }

    public bool HasLeft { get; set; }

    public bool HasTop { get; set; }

    public bool HasRight { get; set; }

    public bool HasBottom { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var size = System.Convert.ToDouble(value ?? 0, culture) * ThicknessValue;
        return new Thickness(HasLeft ? size : 0, HasTop ? size : 0, HasRight ? size : 0, HasBottom ? size : 0);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
