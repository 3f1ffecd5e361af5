using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Optional;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// An Option&lt;T&gt;: true when it has a value.
/// </summary>
public class OptionToBoolConverter<T> : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is Option<T> option && option.HasValue;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>
/// An Option&lt;T&gt;: its value, or DefaultValue when it has none.
/// </summary>
public class OptionToAnyValueConverter<T> : IValueConverter
{
    public T DefaultValue { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is Option<T> option ? option.ValueOr(DefaultValue) : DefaultValue;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
