using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Events;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Prism.Commands;
using Realms;

namespace Ralmetra.Shelf.Filters;

/// <summary>
/// The shelf's filter and sort panel: the three filter toggles and the sort orders follow the
/// account settings. Read and Unread narrow the shelf only when one of them is set alone, and
/// that one cannot be switched off by itself.
/// </summary>
public class ShelfFiltersViewModel : IShelfFilterViewModel
{
    private readonly Realm _realm;
    private readonly IAccountSettings _accountSettings;
    private readonly ISettingsWriter _settingsWriter;
    private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

    public ShelfFiltersViewModel(IContainer container)
    {
        if (container == null)
        {
            throw new ArgumentNullException(nameof(container));
        }

        var realmFactory = container.Resolve<IRealmFactory>();
        _realm = realmFactory.GetInstance();
        _accountSettings = realmFactory.GetRealmRepository<ISettingsRepository>(_realm).Account;
        _settingsWriter = container.Resolve<ISettingsWriter>();

        ReadFilter = container.Resolve<IShelfFilterModel, ShelfFilterKind>(ShelfFilterKind.Read);
        UnreadFilter = container.Resolve<IShelfFilterModel, ShelfFilterKind>(ShelfFilterKind.Unread);
        OnlyDownloadedFilter = container.Resolve<IShelfFilterModel, ShelfFilterKind>(ShelfFilterKind.OnlyDownloaded);

        SortOrderItems = Enum.GetValues<ShelfSortOrder>()
            .Select(order => new SelectableItem<ShelfSortOrder>(order, StringResources.ResourceManager.GetString($"ShelfSortOrder{order}")))
            .ToList();

        CloseCommand = new DelegateCommand(UiEvents.ShelfFilterCloseRequested.Publish);
        SortOrderSelectedCommand = new DelegateCommand<SelectableItem<ShelfSortOrder>>(item =>
            _settingsWriter.WriteSettings((IAccountSettings account) => account.UpdateShelfSortingOrder(item.Item)));

        _subscriptions.Add(_accountSettings.ObserveForChange(x => x.ActiveShelfFilters)
            .Subscribe(_ => UpdateFilters(_accountSettings.ActiveShelfFilters)));
        _subscriptions.Add(_accountSettings.ObserveForChange(x => x.ActiveShelfSortOrder)
            .Subscribe(_ => UpdateSortOrder(_accountSettings.ActiveShelfSortOrder)));
    }

    public ICommand CloseCommand { get; }

    public ICommand SortOrderSelectedCommand { get; }

    public IShelfFilterModel ReadFilter { get; }

    public IShelfFilterModel UnreadFilter { get; }

    public IShelfFilterModel OnlyDownloadedFilter { get; }

    public IEnumerable<SelectableItem<ShelfSortOrder>> SortOrderItems { get; }

    private void UpdateFilters(ShelfFilterKind filters)
    {
        var read = filters.HasFlag(ShelfFilterKind.Read);
        var unread = filters.HasFlag(ShelfFilterKind.Unread);

        ReadFilter.IsActive = read;
        ReadFilter.CanBeChanged = !read || unread;
        UnreadFilter.IsActive = unread;
        UnreadFilter.CanBeChanged = !unread || read;
        OnlyDownloadedFilter.IsActive = filters.HasFlag(ShelfFilterKind.OnlyDownloaded);
        OnlyDownloadedFilter.CanBeChanged = true;
    }

    private void UpdateSortOrder(ShelfSortOrder sortOrder)
    {
        foreach (var item in SortOrderItems)
        {
            item.IsSelected = item.Item == sortOrder;
        }
    }

    public void Dispose()
    {
        _subscriptions.Dispose();
        _realm.Dispose();
    }
}
