using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Handlers;
using Ralmetra.Kindle.Sync.Events;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;

namespace Ralmetra.Sync
{
    /// <summary>
    /// The sync errors the user has to act on, from its creation until it is disposed: storage
    /// access refused (the storage permission is asked for), the password refused by the server
    /// (the wrong-password dialog: sync again or log out) and maintenance on the server (its message
    /// shown). The platforms adjust each reaction to the screen in front.
    /// </summary>
    public class SyncErrorHandler : IHandleEvent, IDisposable
    {
        private readonly IContainer _container;
        private readonly CompositeDisposable _subscriptions = new();
        private bool _isShowingMaintenanceMessage;

        public SyncErrorHandler(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));

            _subscriptions.Add(EventsHub.EventsStream<SynchronizeEvents.UnauthorizedAccessError>()
                .ObserveOnUI()
                .Select(_ => Observable.FromAsync(OnUnauthorizedAccessError))
                .Concat()
                .Subscribe());
            _subscriptions.Add(EventsHub.EventsStream<SynchronizeEvents.WrongPasswordError>().Select(_ => 0)
                .Merge(EventsHub.EventsStream<KindleSyncEvents.WrongPasswordError>().Select(_ => 0))
                .ObserveOnUI()
                .Select(_ => Observable.FromAsync(OnWrongPasswordError))
                .Concat()
                .Subscribe());
            // The sync manager answers sync requests, so its results are followed from the first request on.
            _subscriptions.Add(_container.Resolve<ISyncRequestService>().SyncRequestedStream
                .Take(1)
                .SelectMany(_ => _container.Resolve<ISyncManager>().SyncResultStream)
                .Where(result => result.Match(_ => false, error => error.IsMaintenanceError))
                .ObserveOnUI()
                .Subscribe(result => result.MatchNone(error =>
                {
                    if (_isShowingMaintenanceMessage)
                    {
                        return;
                    }

                    _isShowingMaintenanceMessage = true;
                    HandleMaintenanceOnServerError(
                        error.Exception.Map(e => e.Message).ValueOr(StringResources.DefaultMaintenanceOnServerErrorMessage),
                        () => _isShowingMaintenanceMessage = false);
                })));
        }

        /// <summary>
        /// No dialog is open: a sync error never opens a dialog over another.
        /// </summary>
        protected bool CanHandleError() => !_container.Resolve<IRalmetraDialogService>().IsShowingDialog;

        protected virtual async Task OnUnauthorizedAccessError()
        {
            if (!CanHandleError())
                return;

            var permissionHandler = _container.Resolve<IPermissionHandler>();
            if (!await permissionHandler.CheckStoragePermission())
            {
                permissionHandler.OpenAppSettings();
            }
        }

        protected virtual async Task OnWrongPasswordError()
        {
            if (!CanHandleError())
                return;

            var result = await _container.Resolve<IRalmetraDialogService>().ShowWrongPasswordDialog().FirstOrDefaultAsync();
            switch (result)
            {
                case PasswordActionResult.LeftButtonAction:
                    _container.Resolve<ISyncRequestController>().RequestSyncAll();
                    break;
                case PasswordActionResult.RightButtonAction:
                    await MainMenu.MainMenuModel.LogoutToWelcomeView(_container);
                    break;
            }
        }

        /// <summary>
        /// Shows the server's maintenance message; onDialogHasShown runs once the user closed it.
        /// </summary>
        protected virtual void HandleMaintenanceOnServerError(string message, Action onDialogHasShown)
        {
            _container.Resolve<IRalmetraDialogService>()
                .ShowMessage(MessageDialogModel.Error(StringResources.GeneralErrorDialogTitle, message, StringResources.Ok))
                .ObserveOnUI()
                .Subscribe(_ => onDialogHasShown());
        }

        public void Dispose() => _subscriptions.Dispose();
    }
}
