using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Main;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Handlers
{
    /// <summary>
    /// Opens the app URLs of OpenAppUrlEventsHub (a push message's in-app link, relative to the
    /// catalogue) on the catalogue tab, from Init until Reset (or Dispose). Registered as an
    /// app-wide handler, so EventHandlers.Init starts it.
    /// </summary>
    public class OpenAppUrlEventsHandler : IOpenAppUrlEventsHandler, IHandleEvent<string>
    {
        private readonly IContainer _container;
        private readonly SerialDisposable _subscription = new SerialDisposable();

        public OpenAppUrlEventsHandler(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public void Init()
        {
            _subscription.Disposable = OpenAppUrlEventsHub.Hub.EventsStream()
                .ObserveOnUI()
                .Subscribe(Open);
        }

        public void Reset()
        {
            _subscription.Disposable = Disposable.Empty;
        }

        public void Dispose() => Reset();

        private void Open(string appUrl)
        {
            this.LogDebug($"{nameof(Open)} {appUrl}");
            var catalogueAddress = _container.Resolve<ISettingsReader>().GetSettings(config => config.CatalogueAddress);
            var catalogueUrl = "https://" + catalogueAddress + (appUrl.StartsWith("/") ? appUrl : "/" + appUrl);
            _container.Resolve<IMainScreenTabsController>().RequestCatalogueTab(catalogueUrl);
        }
    }
}
