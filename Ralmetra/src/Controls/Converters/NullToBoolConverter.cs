using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// PositiveValue (true) for a value, NegativeValue (false) for null.
/// </summary>
public class NullToBoolConverter : IValueConverter
{
    public object PositiveValue { get; set; } = true;

    public object NegativeValue { get; set; } = false;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value == null ? NegativeValue : PositiveValue;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
