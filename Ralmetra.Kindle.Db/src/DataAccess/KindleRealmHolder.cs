/*
 * Opens one Realm through the registered IKindleRealmFactory inside an observable and keeps it for
 * later reads of Instance. A static ManualResetEvent lets one Init run at a time. It also lets
 * WaitForInit block until the current setup ends, whether the setup succeeded or failed. Reading
 * Instance before a setup has succeeded throws.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.IoC;
using Optional;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Kindle.Db.DataAccess;

public class KindleRealmHolder : IKindleRealmHolder
{
    /// <summary>
    /// Stays None until the factory returns a Realm. A failed Init leaves it None.
    /// </summary>
    private Option<Realm> _instanceOrNone = Option.None<Realm>();

    /// <summary>
    /// Static and created signalled, so every holder shares it. A WaitForInit before any Init
    /// returns at once.
    /// </summary>
    private static readonly ManualResetEvent SyncEvent = new(true);

    public Realm Instance => _instanceOrNone.ValueOrFailure("KindleRealmHolder is not initialized");

    public void Init()
    {
        this.LogDebug("Init initial wait");
        // Blocks while another Init is still running. For example, a second Init waits here until
        // the first one's subscription sets the event, then takes the HasValue branch below.
        SyncEvent.WaitOne();
        this.LogDebug("Init initial reset");
        // The event stays unsignalled until the work ends, so WaitForInit callers block in the
        // meantime.
        SyncEvent.Reset();
        if (_instanceOrNone.HasValue)
        {
            this.LogDebug("Init instance has value");
            // The event must be set before this early return, or every later Init and WaitForInit
            // would block forever.
            SyncEvent.Set();
            return;
        }

        // The Realm is opened inside this observable, which is run through RunInUIObserveOnTask.
        // Init does not wait on the event after subscribing.
        ObservableFactory.CreateUnit(() =>
            {
                this.LogDebug("Init resolving KindleRealmFactory");
                IKindleRealmFactory realmFactory = IoCContainer.Instance.Resolve<IKindleRealmFactory>();

                this.LogDebug("Init getting Realm instance");
                _instanceOrNone = realmFactory.GetInstance().Some();
            })
            .RunInUIObserveOnTask()
            .Subscribe(_ =>
                {
                    this.LogDebug("Init finish");
                    SyncEvent.Set();
                },
                e =>
                {
                    this.LogDebug($"{nameof(Init)} exception: {e}");
                    // The error path also sets the event so that waiters are released. Instance
                    // still throws afterwards because no Realm was stored.
                    SyncEvent.Set();
                });
    }

    public void WaitForInit()
    {
        // Returns at once when no setup is in progress.
        SyncEvent.WaitOne();
    }
}
