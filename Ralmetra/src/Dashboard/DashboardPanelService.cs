/*
 * Builds the dashboard's panel list inside the observable returned by ProvidePanels: a cached
 * stats panel, an error panel, a device-limit panel, then the panels supplied by the unlimited
 * info, keeping only those whose CanShow is true. Command requests from action panels are
 * forwarded as PanelActionRequested events. These forwarding subscriptions are kept in one shared
 * collection, guarded by a lock, and are discarded and rebuilt on every run.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dashboard.Panels;
using Ralmetra.Events.Dashboard;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Optional;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;

namespace Ralmetra.Dashboard
{
    public class DashboardPanelService : IDashboardPanelService
    {
        private readonly IPlatformInfo _platformInfo;
        private readonly object _sync = new();
        /// <summary>
        /// Lazy creation means one stats panel instance is built on first use and reused in every
        /// panel list.
        /// </summary>
        private readonly Lazy<UserStatsPanel> _statsPanel = new(() => new UserStatsPanel());
        /// <summary>
        /// Holds only the forwarding subscriptions from the most recent run.
        /// </summary>
        private readonly CompositeDisposable _panelSubscriptions = new();

        public DashboardPanelService(IPlatformInfo platformInfo)
        {
            _platformInfo = platformInfo;
        }

        public IObservable<IEnumerable<IDashboardPanelModel>> ProvidePanels(IUnlimitedInfo unlimitedInfo)
        {
            return ObservableFactory.CreateSingle(() =>
            {
                this.LogDebug($"{nameof(ProvidePanels)} started");
                List<IDashboardPanelModel> panels;

                lock (_sync)
                {
                    // Clear disposes the previous run's subscriptions, so panels from an older
                    // list stop publishing before new subscriptions are added.
                    _panelSubscriptions.Clear();
                }

                unlimitedInfo.ServerErrorMessage.MatchSome(message => { this.LogDebug($"{nameof(ProvidePanels)} {nameof(unlimitedInfo)}.{nameof(unlimitedInfo.ServerErrorMessage)}: {message}"); });

                panels = new List<IDashboardPanelModel>
                {
                    _statsPanel.Value,
                    DashboardPanels.ErrorPanel(unlimitedInfo),
                    DashboardPanels.DeviceLimitReachedPanel(unlimitedInfo, _platformInfo.DeviceKind)
                };

                panels.AddRange(unlimitedInfo.DashboardPanels());

                this.LogDebug($"{nameof(ProvidePanels)} panels count is {panels.Count}");
                this.LogDebug($"{nameof(ProvidePanels)} panels:{Environment.NewLine}{string.Join(Environment.NewLine, panels)}");

                lock (_sync)
                {
                    this.LogDebug($"{nameof(ProvidePanels)} is publishing {nameof(DashboardViewEvents.PanelActionRequested)} events");
                    // Every ActionPanel is subscribed here, before the CanShow filter, so a panel
                    // that is later filtered out still forwards its commands.
                    panels.OfType<ActionPanel>().ForEach(panel => panel.CommandRequest.Subscribe(action =>
                    {
                        this.LogDebug($"{nameof(ProvidePanels)} publishing {nameof(DashboardViewEvents.PanelActionRequested)} with action {action}");
                        DashboardViewEvents.PanelActionRequested.Publish(action);
                    }).DisposeWith(_panelSubscriptions));
                }

                return panels.Where(x => x.CanShow()).ToList();
            });
        }
    }
}
