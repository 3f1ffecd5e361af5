using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// PositiveValue (true) for a string with any text in it, else NegativeValue (false).
/// </summary>
public class NotEmptyStringToBoolConverter : IValueConverter
{
    public object PositiveValue { get; set; } = true;

    public object NegativeValue { get; set; } = false;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        string.IsNullOrEmpty(value as string) ? NegativeValue : PositiveValue;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
