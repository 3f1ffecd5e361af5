/*
 * Backs one removable filter chip. A chip built with a filter kind takes that kind out of the
 * account's active Kindle shelf filters. A chip built without one restores the default filters.
 * Both constructors resolve the settings reader and writer from the container, and every tap also
 * publishes an analytics event.
 */
using System;
using System.Windows.Input;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Optional;
using Prism.Commands;

namespace Ralmetra.Shelf.KindleFilters;

public class KindleFilterChipModel : IKindleFilterChipModel
{
    public KindleFilterChipModel(KindleShelfFilterKind filterKind, IContainer container) : this(container)
    {
        FilterKind = filterKind.Some();
    }

    /// <summary>
    /// The kind-taking constructor chains here, so both chip variants get the same null check and
    /// the same settings services.
    /// </summary>
    public KindleFilterChipModel(IContainer container)
    {
        if(container is null) 
        {
            throw new ArgumentNullException(nameof(container));
        }

        _settingsReader = container.Resolve<ISettingsReader>();
        _settingsWriter = container.Resolve<ISettingsWriter>();
        RemoveFilterCommand = new DelegateCommand(RemoveFilter);
    }

    public Option<KindleShelfFilterKind> FilterKind { get; }

    public ICommand RemoveFilterCommand { get; }

    private void RemoveFilter()
    {
        FilterKind.Match(kind =>
        {
            var activeFilter = _settingsReader.GetSettings(account => account.ActiveKindleShelfFilters);
            // This is an equality test, not a flag test. When the chip's kind is the only active
            // filter, defaults are restored instead of toggling. For example, active Ebooks with
            // an Ebooks chip restores defaults, while active Ebooks|Audiobooks toggles Ebooks.
            if(activeFilter == kind)
            {
                _settingsWriter.WriteSettings(account => account.RestoreDefaultKindleFilters());
            }
            else
            {
                _settingsWriter.WriteSettings(account => account.ToggleKindleFilter(kind));
            }
        }, () => { _settingsWriter.WriteSettings(account => account.RestoreDefaultKindleFilters()); });

        // This runs after either branch and publishes the option itself, so kindless chips are
        // reported too.
        AnalyticsEvents.KindleShelfFilterChipTapped.Publish(FilterKind);
    }
    
    private readonly ISettingsReader _settingsReader;
    private readonly ISettingsWriter _settingsWriter;
}
