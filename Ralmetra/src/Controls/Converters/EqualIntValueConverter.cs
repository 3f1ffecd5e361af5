using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// PositiveValue for a number equal to ExcpectedValue, NegativeValue for any other.
/// </summary>
public class EqualIntValueConverter : IValueConverter
{
    public int ExcpectedValue { get; set; }

    public object PositiveValue { get; set; }

    public object NegativeValue { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        System.Convert.ToInt32(value ?? 0, culture) == ExcpectedValue ? PositiveValue : NegativeValue;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
