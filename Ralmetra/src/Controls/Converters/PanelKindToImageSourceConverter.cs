using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Ralmetra.Dashboard.Panels;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// A panel's kind to its background image: PositiveValue, NegativeValue or NeutralValue names it
/// (an empty name gives no image). With the parameter "True" the name itself comes back (for a
/// drawable resource), otherwise the image source of that file.
/// </summary>
public class PanelKindToImageSourceConverter : IValueConverter
{
    public string PositiveValue { get; set; }

    public string NegativeValue { get; set; }

    public string NeutralValue { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var name = value switch
        {
            PanelKind.Positive => PositiveValue,
            PanelKind.Negative => NegativeValue,
            _ => NeutralValue
        };

        if (string.Equals(parameter as string, bool.TrueString, StringComparison.OrdinalIgnoreCase))
            return name;

        return string.IsNullOrEmpty(name) ? null : ImageSource.FromFile(name);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
