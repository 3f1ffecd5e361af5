using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// A number times Factor plus Constant (a position shifted by a fixed width, for one).
/// </summary>
public class MultiplyNumberConverter : IValueConverter
{
    public double Factor { get; set; } = 1d;

    public double Constant { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        System.Convert.ToDouble(value ?? 0d, CultureInfo.InvariantCulture) * Factor + Constant;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
