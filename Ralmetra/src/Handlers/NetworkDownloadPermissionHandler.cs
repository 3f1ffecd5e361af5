using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download;
using Optional;
using IConnectivity = Ralmetra.Mobile.Sync.IConnectivity;

namespace Ralmetra.Handlers
{
    /// <summary>
    /// Whether a book may download on the current network: without a connection not at all, over
    /// Wi-Fi (or any other connection that is not a mobile one) always, over the mobile network only
    /// with the user's consent for that book. The user's answer is stored for the book and for the
    /// other part of its synchrobook.
    /// </summary>
    public class NetworkDownloadPermissionHandler : INetworkDownloadPermissionHandler
    {
        private readonly IContainer _container;
        private readonly IConnectivity _connectivity;
        private readonly IGsmPermissionService _gsmPermissionService;

        private NetworkDownloadPermissionHandler(IContainer container)
        {
            _container = container;
            _connectivity = container.Resolve<IConnectivity>();
            _gsmPermissionService = container.Resolve<IGsmPermissionService>();
        }

        public static INetworkDownloadPermissionHandler Create(IContainer container) =>
            new NetworkDownloadPermissionHandler(container ?? throw new ArgumentNullException(nameof(container)));

        public NetworkPermissionState CheckNetworkPermission(Guid localId)
        {
            if (!_connectivity.IsConnected)
                return NetworkPermissionState.NoNetwork;

            if (_connectivity.IsWifiConnection() || !_connectivity.IsGsmConnection())
                return NetworkPermissionState.Allowed;

            return _gsmPermissionService.CanDownloadOnGsm(localId) ? NetworkPermissionState.Allowed : NetworkPermissionState.RestrictedToWifi;
        }

        public IObservable<NetworkPermissionState> AskForPermissionToDownloadOnCurrentNetwork(Guid localId, string title, bool native = false) =>
            Observable.Create<NetworkPermissionState>(observer =>
            {
                var dialogService = native ? _container.Resolve<INativeDialogService>() : _container.Resolve<IDialogService>();
                var question = MessageDialogModel.Question(title, StringResources.NetworkDownloadConfirmationMessage, StringResources.Download, StringResources.Cancel);
                dialogService.AskQuestion(question,
                    () => Answer(observer, localId, NetworkPermissionState.Allowed),
                    () => Answer(observer, localId, NetworkPermissionState.RestrictedToWifi));
                return Disposable.Empty;
            });

        private void Answer(IObserver<NetworkPermissionState> observer, Guid localId, NetworkPermissionState state)
        {
            var synchrobookPart = _container.Resolve<IRealmFactory>().GetById<IPublication, Option<Guid>>(localId, p => p.SynchrobookPartId()).Flatten();
            foreach (var id in synchrobookPart.Match(part => new[] { localId, part }, () => new[] { localId }))
            {
                if (state == NetworkPermissionState.Allowed)
                    _gsmPermissionService.PermitOnGsmDownload(id);
                else
                    _gsmPermissionService.RestrictDownloadToWifi(id);
            }

            observer.OnNext(state);
            observer.OnCompleted();
        }
    }
}
