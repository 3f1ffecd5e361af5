using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// true becomes false and false true, both ways; a value that is no bool gives false.
/// </summary>
public class InvertedBooleanValueConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
}
