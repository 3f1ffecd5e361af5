using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Ralmetra.ReaderSettings;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// The reader settings' main page gives PositiveValue, a list page NegativeValue.
/// </summary>
public class ReaderViewTypeToBoolConverter : IValueConverter
{
    public bool PositiveValue { get; set; }

    public bool NegativeValue { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is SettingsViewType.Main ? PositiveValue : NegativeValue;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
