/*
 * Keeps one process-wide Realm, opened once and guarded by a manual-reset event used as a gate.
 * Init waits for any earlier Init to settle and then closes the gate. If a Realm is already held,
 * it reopens the gate at once; otherwise it opens the Realm through the container's IRealmFactory
 * inside an observable and reopens the gate on success or error. WaitForInit blocks until that
 * work settles, and Instance throws until a Realm has been stored.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using Optional;
using Optional.Unsafe;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.IoC;
using Realms;
using IoCContainer = Ralmetra.Mobile.IoC.IoCContainer;

namespace Ralmetra.Mobile.Db.DataAccess
{
    public class RealmHolder
    {
        private static Option<Realm> _instanceOrNone = Option.None<Realm>();

        /// <summary>
        /// The event starts signalled, so the first Init and any WaitForInit called before Init do
        /// not block.
        /// </summary>
        private static readonly ManualResetEvent SyncEvent = new ManualResetEvent(true); 

        public static Realm Instance => _instanceOrNone.ValueOrFailure("RealmHolder is not initialized");

        public static void Init()
        {
            "RealmHolder".LogDebug("Initial wait");
            SyncEvent.WaitOne();

            "RealmHolder".LogDebug("Initial reset");
            SyncEvent.Reset();

            if (_instanceOrNone.HasValue)
            {
                "RealmHolder".LogDebug("_instanceOrNone has value  SyncEvent.Set");
                SyncEvent.Set();
                return;
            }

            ObservableFactory.CreateUnit(() =>
            {
                "RealmHolder".LogDebug("Init resolving realm factory");
                var realmFactory = IoCContainer.Instance.Resolve<IRealmFactory>();
                "RealmHolder".LogDebug("Init get realm instance");
                _instanceOrNone = realmFactory.GetInstance().Some();
            })
            .RunInUIObserveOnTask()
            .Subscribe(_ => 
                {
                    "RealmHolder".LogDebug($"Init finish SyncEvent.Set");
                    SyncEvent.Set();
                }, 
                e =>
                {
                    "RealmHolder".LogDebug($"Init error {e} - SyncEvent.Set");
                    // The gate reopens on error too, so waiters are released and Instance then
                    // throws its not-initialized failure.
                    SyncEvent.Set();
                });
        }

        public static void WaitForInit()
        {
            SyncEvent.WaitOne();
        }
    }
}
