using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Optional;
using Prism.Commands;
using Prism.Mvvm;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using static Ralmetra.Events.Shelf.KindleEvents;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Sync.Errors;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Mobile.Localization;
using Ralmetra.Shelf.Kindle.CheckConnection;
using Ralmetra.ViewModels;

namespace Ralmetra.Shelf.Kindle.DeviceRecycle
{
    /// <summary>
    /// Setup step shown when the account has no free device slot for the Kindle: recycling frees
    /// one, then the subscription state is refreshed by activating the Kindle again. A failed
    /// recycle goes to the check connection step (with the server's reason when it gave one).
    /// </summary>
    public class DeviceRecycleViewModel : ViewModelBase, IDeviceRecycleViewModel
    {
        private readonly IKindleDeviceManager _deviceManager;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private Option<IKindleActivationPayload> _payload;
        private DeviceRecycleStep _step = DeviceRecycleStep.RecycleInformation;
        private Option<string> _recyclesLeftMessage;

        public DeviceRecycleViewModel(IContainer container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));

            _deviceManager = container.Resolve<IKindleDeviceManager>();
            RecycleDeviceCommand = new DelegateCommand<IActionButtonInfo>(info =>
            {
                info.PublishClickedEvent();
                Recycle();
            });
            // Retries after a failure: only once a payload waits here for its recycle.
            EventsHub.EventsStream<RetryRecycleDevice>().ObserveOnUI().Where(_ => _payload.HasValue)
                .Subscribe(_ => Recycle()).DisposeWith(_subscriptions);
            EventsHub.EventsStream<RetryRefreshUnlimitedState>().ObserveOnUI().Where(_ => _payload.HasValue)
                .Subscribe(_ => RefreshUnlimitedState()).DisposeWith(_subscriptions);
        }

        public DeviceRecycleStep Step
        {
            get => _step;
            private set => SetProperty(ref _step, value);
        }

        public ICommand RecycleDeviceCommand { get; }

        public Option<string> RecyclesLeftMessage
        {
            get => _recyclesLeftMessage;
            private set => SetProperty(ref _recyclesLeftMessage, value);
        }

        public void SetKindleActivationPayload(IKindleActivationPayload kindleActivationPayload)
        {
            if (kindleActivationPayload == null) throw new ArgumentNullException(nameof(kindleActivationPayload));

            _payload = kindleActivationPayload.Some();
            Step = DeviceRecycleStep.RecycleInformation;
            var recyclesLeft = kindleActivationPayload.Response.UnlimitedRecyclesLeft;
            RecyclesLeftMessage = recyclesLeft > 0
                ? string.Format(StringResources.RecyclesLeftMessage, recyclesLeft).Some()
                : Option.None<string>();
        }

        private IKindleActivationPayload Payload =>
            _payload.ValueOr(() => throw new InvalidOperationException("The activation payload is not set"));

        private void Recycle()
        {
            var payload = Payload;
            Step = DeviceRecycleStep.RecycleInProgress;
            _deviceManager.Recycle(payload.Response.DeviceId)
                .RunInTask()
                .ObserveOnUI()
                .Subscribe(result => result.Match(_ => RefreshUnlimitedState(), OnRecycleError));
        }

        private void OnRecycleError(KindleRecycleDeviceError error)
        {
            if (error.ErrorCode == KindleRecycleDeviceErrorCode.AlreadyInProgress)
            {
                return;
            }

            Step = DeviceRecycleStep.RecycleInformation;
            CheckConnectionRequested.Publish(NetworkRestoredKindleAction.RecycleDevice,
                message: error.ServerResult.Map(RecycleErrorMessage).ValueOr((string)null));
        }

        /// <summary>
        /// A new activation of the Kindle brings the account's state after the recycle.
        /// </summary>
        private void RefreshUnlimitedState()
        {
            var payload = Payload;
            Step = DeviceRecycleStep.RefreshUnlimitedStateInProgress;
            RetryActivateDevice.Publish(new KindleDeviceInfo(payload.SerialNumber, payload.DatFilePath));
        }

        private static string RecycleErrorMessage(RecycleRequestOutcome outcome) => outcome switch
        {
            RecycleRequestOutcome.NoRecycleAttemptsLeft => StringResources.KindleRecycleError_NoRecycleAttemptsLeft,
            RecycleRequestOutcome.DeviceNotFound => StringResources.KindleRecycleError_DeviceNotFound,
            RecycleRequestOutcome.DeviceRegisteredWithOtherUser => StringResources.KindleRecycleError_DeviceRegisteredWithOtherUser,
            RecycleRequestOutcome.UserHasNoUnlimited => StringResources.KindleRecycleError_UserHasNoUnlimited,
            RecycleRequestOutcome.InvalidUnlimitedState => StringResources.KindleRecycleError_InvalidUnlimitedState,
            RecycleRequestOutcome.RecycleNotAllowedInTrial => StringResources.KindleRecycleError_RecycleNotAllowedInTrial,
            RecycleRequestOutcome.NoVictimFound => StringResources.KindleRecycleError_NoVictimFound,
            _ => StringResources.KindleUnexpectedErrorOccured
        };

        public void OnAppear()
        {
        }

        public void OnDisappear()
        {
        }

        public void Dispose() => _subscriptions.Dispose();
    }
}
