using System;
using System.Reactive.Linq;
using System.Windows.Input;
using Optional;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Ralmetra.Browser;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using static Ralmetra.Events.Shelf.KindleEvents;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Domain.Extensions;
using Ralmetra.Kindle.Sync;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.Navigation;
using Ralmetra.Shelf.Kindle.CheckConnection;

namespace Ralmetra.Shelf.Kindle.Activation
{
    /// <summary>
    /// Setup step that activates the Kindle on the signed-in account. Activated, the device is
    /// recorded and the wizard told it is configured; with no free device slot the wizard goes to
    /// recycling one; network and server failures go to the check connection step, a wrong
    /// password first through the wrong-password dialog; anything else shows the error view.
    /// </summary>
    public class DeviceActivationViewModel : BindableBase, IDeviceActivationViewModel
    {
        private readonly IKindleUserManager _kindleUserManager;
        private readonly IKindleActivationWorkflow _activationWorkflow;
        private readonly IAppConfigProvider _appConfigProvider;
        private readonly IContainer _container;
        private KindleViewState _viewState = KindleViewState.Default.WithProgressState(true);
        private Option<string> _errorTitle;
        private Option<string> _errorMessage;

        public DeviceActivationViewModel(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _kindleUserManager = container.Resolve<IKindleUserManager>();
            _activationWorkflow = container.Resolve<IKindleActivationWorkflow>();
            _appConfigProvider = container.Resolve<IAppConfigProvider>();
            ContactSupportCommand = new DelegateCommand<IActionButtonInfo>(ContactSupport);
        }

        public KindleViewState ViewState
        {
            get => _viewState;
            private set => SetProperty(ref _viewState, value);
        }

        public Option<string> ErrorTitle
        {
            get => _errorTitle;
            private set => SetProperty(ref _errorTitle, value);
        }

        public Option<string> ErrorMessage
        {
            get => _errorMessage;
            private set => SetProperty(ref _errorMessage, value);
        }

        public ICommand ContactSupportCommand { get; }

        public void ActivateDevice(IKindleDeviceInfo kindleDeviceInfo)
        {
            if (kindleDeviceInfo == null) throw new ArgumentNullException(nameof(kindleDeviceInfo));

            var deviceInfo = new KindleDeviceInfo(kindleDeviceInfo.SerialNumber, kindleDeviceInfo.Path);
            ViewState = KindleViewState.Default.WithProgressState(true);
            ErrorTitle = Option.None<string>();
            ErrorMessage = Option.None<string>();

            _appConfigProvider.UserName.FlatMap(user => _appConfigProvider.Password.Map(password => (user, password))).Match(
                credentials => ObservableFactory.CreateSingle(() => _kindleUserManager.ActivateKindleDevice(deviceInfo.SerialNumber, credentials.user, credentials.password))
                    .RunInTask()
                    .ObserveOnUI()
                    .Subscribe(result => result.Match(
                        response => OnActivated(response, deviceInfo),
                        error => OnActivationError(error, deviceInfo))),
                () => ShowActivationError(StringResources.KindleDeviceActivation_Title, StringResources.KindleUnexpectedErrorOccured));
        }

        private void OnActivated(ActivationUnlimitedResponse response, KindleDeviceInfo deviceInfo)
        {
            var payload = KindleActivationPayload.Create(response, deviceInfo.SerialNumber, deviceInfo.Path);
            // The server answers the device limit reached when the account has no slot left for it.
            if (response.ErrorCode == UnlimitedError.DeviceLimitReached)
            {
                RecycleDeviceRequested.Publish(payload);
                return;
            }

            _activationWorkflow.Activate(payload);
            ViewState = KindleViewState.Default;
            DeviceConfigured.Publish();
        }

        private void OnActivationError(DeviceActivationError error, KindleDeviceInfo deviceInfo)
        {
            switch (error.ErrorCode)
            {
                case DeviceActivationErrorCode.ProtocolError when error.Exception.IsWrongPasswordError():
                    _container.Resolve<IRalmetraDialogService>().ShowWrongPasswordDialog()
                        .Take(1)
                        .ObserveOnUI()
                        .Subscribe(result => OnWrongPasswordDialogClosed(result, deviceInfo));
                    break;
                case DeviceActivationErrorCode.NoNetworkAvailable:
                case DeviceActivationErrorCode.ProtocolError:
                    CheckConnectionRequested.Publish(NetworkRestoredKindleAction.ActivateDevice, deviceInfo);
                    break;
                default:
                    ShowActivationError(StringResources.KindleDeviceActivation_Title, StringResources.KindleUnexpectedErrorOccured);
                    break;
            }
        }

        /// <summary>
        /// The left button signs the user out (the setup closes); resetting the password opens its
        /// page. Either way the device waits on the check connection step to be activated again.
        /// </summary>
        private void OnWrongPasswordDialogClosed(PasswordActionResult result, KindleDeviceInfo deviceInfo)
        {
            switch (result)
            {
                case PasswordActionResult.LeftButtonAction:
                    _container.Resolve<IUserManager>().Logout().Subscribe();
                    ConfigureKindleCloseRequested.Publish();
                    return;
                case PasswordActionResult.ResetPassword:
                    _container.Resolve<IAppNavigationService>().NavigateTo(Constants.Views.BrowserViewBottom, new NavigationParameters
                    {
                        { BrowserActionViewModel.BrowserActionNav, BrowserAction.ForgetPassword }
                    }).Subscribe();
                    break;
            }

            CheckConnectionRequested.Publish(NetworkRestoredKindleAction.ActivateDevice, deviceInfo);
        }

        public void ShowActivationError(string errorTitle, string errorMessage)
        {
            if (string.IsNullOrWhiteSpace(errorTitle))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(errorTitle));
            if (string.IsNullOrWhiteSpace(errorMessage))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(errorMessage));

            ErrorTitle = errorTitle.Some();
            ErrorMessage = errorMessage.Some();
            ViewState = KindleViewState.Default.WithErrorState(true);
            CreatorErrorOccured.Publish();
        }

        private void ContactSupport(IActionButtonInfo actionButtonInfo)
        {
            actionButtonInfo.PublishClickedEvent();
            _container.Resolve<IRalmetraNavigationService>().NavigateToSendErrorPage();
        }

        public void OnAppear()
        {
        }

        public void OnDisappear()
        {
        }
    }
}
