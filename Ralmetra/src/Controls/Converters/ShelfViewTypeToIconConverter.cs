using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// The shelf's view type: the icon of the button that switches to the other one (the list icon
/// while the shelf shows tiles, the tile icon while it shows a list).
/// </summary>
public class ShelfViewTypeToIconConverter : IValueConverter
{
    public ImageSource TileIcon { get; set; }

    public ImageSource ListIcon { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is ShelfViewType.List ? TileIcon : ListIcon;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
