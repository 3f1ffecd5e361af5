using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// A number gives its negative; anything else gives DefaultValue.
/// </summary>
public class NegativeNumberConverter : IValueConverter
{
    public double DefaultValue { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is IConvertible number and not string ? -System.Convert.ToDouble(number, culture) : DefaultValue;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
