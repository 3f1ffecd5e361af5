using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// true gives PositiveValue, anything else NegativeValue; back, PositiveValue gives true.
/// </summary>
public abstract class BoolToValueConverter<T> : IValueConverter
{
    public T PositiveValue { get; set; }

    public T NegativeValue { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is true ? PositiveValue : NegativeValue;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is T typed && EqualityComparer<T>.Default.Equals(typed, PositiveValue);
}

public class BooleanToColorConverter : BoolToValueConverter<Microsoft.Maui.Graphics.Color>
{
}

public class BoolToStringConverter : BoolToValueConverter<string>
{
}

public class BoolToImageSourceConverter : BoolToValueConverter<ImageSource>
{
}
