using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// A product type id to its colour, picked from the parameter's ';'-separated colours by the id as
/// index; an id past the list (or none) takes the last colour.
/// </summary>
public class ProductTypeToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var colors = (parameter as string ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries);
        if (colors.Length == 0)
            return null;

        var index = value == null ? -1 : System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
        return Color.FromArgb(colors[index >= 0 && index < colors.Length ? index : colors.Length - 1]);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
