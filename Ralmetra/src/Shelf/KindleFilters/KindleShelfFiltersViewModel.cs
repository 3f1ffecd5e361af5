using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Events;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Realms;

namespace Ralmetra.Shelf.KindleFilters;

/// <summary>
/// The Kindle shelf's filter panel: one switch per device filter, kept in step with the stored
/// active filters. Of New and RemovedFromDevice at least one stays on, so the last one on cannot be
/// switched off.
/// </summary>
public class KindleShelfFiltersViewModel : IKindleShelfFiltersViewModel
{
    private readonly Realm _realm;
    private readonly IDisposable _subscription;

    public KindleShelfFiltersViewModel(IContainer container)
    {
        if (container == null) throw new ArgumentNullException(nameof(container));

        NewFilter = container.Resolve<IKindleShelfFilterModel, KindleShelfFilterKind>(KindleShelfFilterKind.New);
        RemovedFromDeviceFilter = container.Resolve<IKindleShelfFilterModel, KindleShelfFilterKind>(KindleShelfFilterKind.RemovedFromDevice);
        LoadedOnDeviceFilter = container.Resolve<IKindleShelfFilterModel, KindleShelfFilterKind>(KindleShelfFilterKind.LoadedOnDevice);
        InPreparingFilter = container.Resolve<IKindleShelfFilterModel, KindleShelfFilterKind>(KindleShelfFilterKind.InPreparing);
        CloseCommand = new DelegateCommand(UiEvents.KindleShelfFilterCloseRequested.Publish);

        var realmFactory = container.Resolve<IRealmFactory>();
        _realm = realmFactory.GetInstance();
        _subscription = realmFactory.GetRealmRepository<ISettingsRepository>(_realm).Account
            .ObservePropertyWithValue(account => account.ActiveKindleShelfFilters)
            .ObserveOnUI()
            .Subscribe(Show);
    }

    public ICommand CloseCommand { get; }

    public IKindleShelfFilterModel NewFilter { get; }

    public IKindleShelfFilterModel RemovedFromDeviceFilter { get; }

    public IKindleShelfFilterModel LoadedOnDeviceFilter { get; }

    public IKindleShelfFilterModel InPreparingFilter { get; }

    private void Show(KindleShelfFilterKind active)
    {
        var newActive = active.HasFlag(KindleShelfFilterKind.New);
        var removedActive = active.HasFlag(KindleShelfFilterKind.RemovedFromDevice);
        NewFilter.IsActive = newActive;
        NewFilter.CanBeChanged = !newActive || removedActive;
        RemovedFromDeviceFilter.IsActive = removedActive;
        RemovedFromDeviceFilter.CanBeChanged = !removedActive || newActive;
        LoadedOnDeviceFilter.IsActive = active.HasFlag(KindleShelfFilterKind.LoadedOnDevice);
        LoadedOnDeviceFilter.CanBeChanged = true;
        InPreparingFilter.IsActive = active.HasFlag(KindleShelfFilterKind.InPreparing);
        InPreparingFilter.CanBeChanged = true;
    }

    public void Dispose()
    {
        _subscription.Dispose();
        _realm.Dispose();
    }
}
