using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Ralmetra.Shelf.Collection;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// A collection's view type to the value set for it: Details, Trash or Select.
/// </summary>
public class CollectionViewTypeToBooleanConverter : IValueConverter
{
    public bool Details { get; set; }

    public bool Trash { get; set; }

    public bool Select { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
    {
        CollectionViewType.Trash => Trash,
        CollectionViewType.Select => Select,
        _ => Details
    };

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
