using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Events;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;

namespace Ralmetra.Car
{
    /// <summary>
    /// Turns the app's sign-in, log-out (a country change logs the user out too) and start-up
    /// events into the car browser's handlers; a platform fills the handlers in.
    /// </summary>
    public abstract class CarEventsManager : ICarEventsManager
    {
        protected readonly CompositeDisposable Subscriptions = new CompositeDisposable();
        protected readonly SerialDisposable _appInitializedSubscription = new SerialDisposable();

        public virtual void Init()
        {
            var userManager = IoCContainer.Instance.Resolve<IUserManager>();
            userManager.LoginResultStream.Merge(userManager.RegisterResultStream)
                .Subscribe(_ => HandleSignIn())
                .DisposeWith(Subscriptions);
            EventsHub.EventsStream<DomainEvents.UserLoggedOut>().Select(_ => true)
                .Merge(EventsHub.EventsStream<DomainEvents.CountryChanged>().Select(_ => true))
                .Subscribe(_ => HandleLogOut())
                .DisposeWith(Subscriptions);
            EventsHub.EventsStream<AppEvents.AppInitialized>()
                .Subscribe(_ => HandleAppInitialized())
                .DisposeWith(Subscriptions);
        }

        protected abstract void HandleSignIn();

        protected abstract void HandleLogOut();

        protected abstract void HandleAppInitialized();

        public virtual void Dispose()
        {
            _appInitializedSubscription.Dispose();
            Subscriptions.Dispose();
        }
    }
}
