/*
 * Base class for Android services that must wait for app initialisation before they handle work.
 * OnCreate sets up logging and the container, lets the subclass resolve its services, and starts
 * the service in the foreground while initialisation is still pending. It then runs Init. On
 * success it opens a Realm and begins passing published actions to HandleAction on the UI thread.
 * On failure it reports the error and stops the service. Actions published before then are
 * buffered and replayed in order. OnDestroy drops the subscriptions and the Realm.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Native;
using Ralmetra.Exceptions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;
using Optional;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Droid.Background
{
    public abstract class AppIniterAwareService : Service
    {
        /// <summary>
        /// Created without a size limit, so every action published before PostAppInit subscribes is
        /// kept and delivered once handling starts.
        /// </summary>
        private readonly ReplaySubject<ServiceAction> _actionStream = new ReplaySubject<ServiceAction>();
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private Option<Realm> _realm;

        protected AppIniterAwareService() { }

        protected AppIniterAwareService(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// The lock WithRealm holds around every Realm use; subclasses can take it to order their
        /// own work with those calls.
        /// </summary>
        protected object Sync { get; } = new object();

        protected abstract int NotificationId { get; }

        public override void OnCreate()
        {
            this.LogDebug("OnCreate");

            base.OnCreate();
            DroidLogService.Instance.Init();
            DroidContainerIniter.InitContainer();

            var appIniter = IoCContainer.Instance.Resolve<IAppIniter>();

            // Runs after the container is built, so subclasses can resolve from it here, but
            // before Init has finished.
            ResolveDependencies();

            if (!appIniter.IsAppInitialized)
            {
                StartForeground(NotificationId, Notifications.NotificationHelper.BuildEmptyNotification(this, "ralmetra_general"));
            }

            // Init runs in a task and reports back on the UI thread; adding the subscription to
            // _subscriptions lets OnDestroy cancel a late callback.
            appIniter.Init()
                .RunInTaskObserveOnUI()
                .Subscribe(_ => PostAppInit(), OnAppInitError)
                .DisposeWith(_subscriptions);
        }

        private void OnAppInitError(Exception exception)
        {
            const string message = "OnAppInitError: error during initialization";
            this.LogReport(new AppInitException(message, exception), message);

            // Without initialisation, no action would ever be handled, so the service ends itself.
            StopSelf();
        }

        private void PostAppInit()
        {
            var realmFactory = IoCContainer.Instance.Resolve<IRealmFactory>();
            // The Realm only exists from here on; WithRealm calls made earlier log a warning and
            // skip their action.
            _realm = Option.Some(realmFactory.GetInstance());

            _actionStream.AsObservable()
                .ObserveOnUI()
                .Subscribe(HandleAction)
                .DisposeWith(_subscriptions);
        }

        protected abstract void ResolveDependencies();

        protected void PublishActionRequest(ServiceAction serviceAction)
        {
            _actionStream.OnNext(serviceAction);
        }

        protected abstract void HandleAction(ServiceAction serviceAction);

        public override void OnDestroy()
        {
            base.OnDestroy();

            // After Clear, published actions still go into the buffer but are no longer handled.
            _subscriptions.Clear();

            _realm.Dispose();
            // Reset to None, so WithRealm calls after destruction only log a warning.
            _realm = Option.None<Realm>();
        }

        /// <summary>
        /// Runs the action with the current Realm while holding Sync. The argument is passed
        /// separately so the action need not capture it. If no Realm is open, the action is
        /// skipped.
        /// </summary>
        protected void WithRealm<T>(Action<Realm, T> action, T arg)
        {
            lock (Sync)
            {
                _realm.Match(
                    realm => { action(realm, arg); },
                    () => { this.LogWarning("WithRealm - Realm is missing"); });
            }
        }
    }
}
