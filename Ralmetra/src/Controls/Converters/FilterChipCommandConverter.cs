using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Maui.Controls;
using Prism.Commands;
using Ralmetra.Shelf.Filters;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// The shown filter chips: a command that, given one of them, removes its filter (the reset chip
/// restores the default filters).
/// </summary>
public class FilterChipCommandConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var chips = (value as IEnumerable<IFilterChipModel>)?.ToList() ?? new List<IFilterChipModel>();
        return new DelegateCommand<IFilterChipModel>(chip => chip.RemoveFilterCommand.Execute(null), chip => chips.Contains(chip));
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
