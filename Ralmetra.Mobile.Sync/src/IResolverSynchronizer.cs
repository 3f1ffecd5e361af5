using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Sync.Errors;
using Optional;
using System;
using System.Reactive;

namespace Ralmetra.Mobile.Sync
{
    /// <summary>
    /// Interface providing logic to call resolver and to store the result in AppConfig
    /// </summary>
    public interface IResolverSynchronizer : IDisposable
    {
        void Init();

        /// <summary>
        /// Results are reported on SyncResultStream; the Sync call itself returns nothing.
        /// </summary>
        void Sync();

        /// <summary>
        /// ResolverSyncErrorCode lists AlreadyInProgress and data-unexpired codes as possible
        /// outcomes.
        /// </summary>
        IObservable<Option<Unit, ResolverSyncError>> SyncResultStream { get; }
    }
}
