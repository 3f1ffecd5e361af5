using System;
using System.Reactive.Linq;
using Ralmetra.Events.Dashboard;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;

namespace Ralmetra.Dashboard.Panels;

/// <summary>
/// Asks for a sync. Its command requests PanelAction.Sync and keeps the panel in progress until
/// the sync manager reports that the sync it started has ended.
/// </summary>
public class NeedSyncPanel : InfoPanel
{
    private IDisposable _syncSubscription;

    public NeedSyncPanel() : base(PanelPriority.High, PanelKind.Negative, PanelAction.Sync)
    {
        Title = StringResources.AbonamentNeedSync;
        Description = StringResources.unl_sync_required;
        ActionTitle = StringResources.SettingsSynchronize;
    }

    protected override void OnCommand()
    {
        if (!InProgress)
        {
            InProgress = true;
            _syncSubscription?.Dispose();
            _syncSubscription = IoCContainer.Instance.Resolve<ISyncManager>().IsSynchronizing
                .SkipWhile(isSynchronizing => !isSynchronizing)
                .FirstAsync(isSynchronizing => !isSynchronizing)
                .Subscribe(_ => InProgress = false);
        }

        base.OnCommand();
    }
}
