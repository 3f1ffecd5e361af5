using System;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Main;
using Ralmetra.Mobile.IoC;
using static Ralmetra.Mobile.Common.Events.PushEvents;

namespace Ralmetra.Handlers
{
    /// <summary>
    /// A push notification that leads to the main screen was opened: the dashboard tab is shown.
    /// </summary>
    public class PushToMainScreenHandler : EventsHubHandler<PushToMainScreenOccured>
    {
        private readonly IContainer _container;

        public PushToMainScreenHandler(IContainer container)
            : base(container == null ? throw new ArgumentNullException(nameof(container)) : SchedulerKind.UiScheduler)
        {
            _container = container;
        }

        protected override void Handle(PushToMainScreenOccured @event)
        {
            _container.Resolve<IMainScreenTabsController>().RequestTab(MainScreenTab.Dashboard);
        }
    }
}
