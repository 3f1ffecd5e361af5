using System;
using System.Windows.Input;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.Settings;
using Optional;
using Prism.Commands;

namespace Ralmetra.Shelf.Filters;

/// <summary>
/// A chip for one active shelf filter; a chip with no filter kind is the reset chip, which
/// restores the default filters.
/// </summary>
public class FilterChipModel : IFilterChipModel
{
    private readonly ISettingsWriter _settingsWriter;

    public FilterChipModel(ShelfFilterKind filterKind, ISettingsWriter settingsWriter) : this(settingsWriter)
    {
        FilterKind = filterKind.Some();
    }

    public FilterChipModel(ISettingsWriter settingsWriter)
    {
        _settingsWriter = settingsWriter ?? throw new ArgumentNullException(nameof(settingsWriter));
        RemoveFilterCommand = new DelegateCommand(RemoveFilter);
    }

    public Option<ShelfFilterKind> FilterKind { get; }

    public ICommand RemoveFilterCommand { get; }

    private void RemoveFilter()
    {
        FilterKind.Match(
            kind => _settingsWriter.WriteSettings(account => account.ToggleFilter(kind)),
            () => _settingsWriter.WriteSettings(account => account.RestoreDefaultFilters()));

        AnalyticsEvents.ShelfFilterChipTapped.Publish(FilterKind);
    }
}
