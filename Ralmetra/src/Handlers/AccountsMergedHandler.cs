using System;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Common.Events;

namespace Ralmetra.Handlers
{
    /// <summary>
    /// After the user's accounts were merged, the catalogue's web session still belongs to the old
    /// account: ShouldLogout stays set until the next catalogue page has been opened with a forced
    /// logout (OnLogout).
    /// </summary>
    public class AccountsMergedHandler : EventsHubHandler<SynchronizeEvents.AccountsMerged>
    {
        private static readonly Lazy<IHandleEvent<SynchronizeEvents.AccountsMerged>> LazyInstance =
            new Lazy<IHandleEvent<SynchronizeEvents.AccountsMerged>>(() => new AccountsMergedHandler());

        private static volatile bool _shouldLogout;

        public AccountsMergedHandler() : base(SchedulerKind.TaskPool)
        {
        }

        public static IHandleEvent<SynchronizeEvents.AccountsMerged> Instance => LazyInstance.Value;

        public static bool ShouldLogout => _shouldLogout;

        public static void OnLogout() => _shouldLogout = false;

        protected override void Handle(SynchronizeEvents.AccountsMerged @event) => _shouldLogout = true;
    }
}
