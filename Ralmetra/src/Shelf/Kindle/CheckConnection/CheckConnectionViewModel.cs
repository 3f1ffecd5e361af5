/*
 * Backs a Kindle "check connection" screen. It remembers which Kindle action to retry, and for
 * which device, then re-publishes the matching retry event when the user taps retry while
 * connected. The retry target comes from CheckConnectionRequested events, handled on the UI
 * thread, or from SetupForRetry; the last one to run wins. Retry reads that stored target, and
 * Dispose ends the event subscription.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events.Shelf;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;
using Ralmetra.ViewModels;
using Optional;
using Optional.Unsafe;
using Prism.Commands;
using Prism.Navigation;
using IConnectivity = Ralmetra.Mobile.Sync.IConnectivity;

namespace Ralmetra.Shelf.Kindle.CheckConnection;

public class CheckConnectionViewModel : ViewModelBase, ICheckConnectionViewModel
{
    private readonly IConnectivity _connectivity;

    /// <summary>
    /// Holds the single event subscription made in the constructor, so disposing it stops further
    /// requests from arriving.
    /// </summary>
    private readonly SerialDisposable _subscription = new SerialDisposable();

    /// <summary>
    /// Stays none until SetupForRetry or an event sets it; while none, Retry publishes no Kindle
    /// event.
    /// </summary>
    private Option<NetworkRestoredKindleAction> _retryAction;

    /// <summary>
    /// Only the ActivateDevice retry reads this, with ValueOrFailure, so that action needs a device
    /// stored.
    /// </summary>
    private Option<KindleDeviceInfo> _retryKindleInfo;

    private KindleViewState _viewState;

    private string _message;

    public CheckConnectionViewModel(IContainer container)
    {
        if (container == null)
            throw new ArgumentNullException(nameof(container));

        _connectivity = container.Resolve<IConnectivity>();
        Message = StringResources.KindleCheckConnection_Title;
        RetryCommand = new DelegateCommand<IActionButtonInfo>(Retry);
        ViewState = KindleViewState.Default;
        // Observed on the UI thread so that Message and the retry fields change there.
        _subscription.Disposable = EventsHub.EventsStream<KindleEvents.CheckConnectionRequested>()
            .ObserveOnUI()
            .Subscribe(HandleCheckConnectionRequested);
    }

    public KindleViewState ViewState
    {
        get => _viewState;
        private set => SetProperty(ref _viewState, value);
    }

    public System.Windows.Input.ICommand RetryCommand { get; }

    public string Message
    {
        get => _message;
        private set => SetProperty(ref _message, value);
    }

    private void Retry(IActionButtonInfo actionButtonInfo)
    {
        // Published before the connectivity check, so the click is reported even when offline.
        actionButtonInfo.PublishClickedEvent();

        // The flag is raised and then cleared around a synchronous publish; when offline it is
        // only toggled.
        ViewState = ViewState.WithProgressState(true);

        if (_connectivity.IsConnected)
        {
            _retryAction.MatchSome(action =>
            {
                switch (action)
                {
                    case NetworkRestoredKindleAction.ActivateDevice:
                        KindleEvents.RetryActivateDevice.Publish(_retryKindleInfo.ValueOrFailure());
                        break;
                    case NetworkRestoredKindleAction.RecycleDevice:
                        KindleEvents.RetryRecycleDevice.Publish();
                        break;
                    case NetworkRestoredKindleAction.RefreshUnlimitedState:
                        KindleEvents.RetryRefreshUnlimitedState.Publish();
                        break;
                    default:
                        // Enum values without a case throw from inside the match.
                        throw new ArgumentOutOfRangeException($"{action} not supported");
                }
            });
        }

        ViewState = ViewState.WithProgressState(false);
    }

    public void SetupForRetry(NetworkRestoredKindleAction action, KindleDeviceInfo deviceInfo)
    {
        if (deviceInfo == null)
            throw new ArgumentNullException(nameof(deviceInfo));

        // Overwrites any target stored by an earlier event.
        _retryAction = action.Some();
        _retryKindleInfo = deviceInfo.Some();
    }

    private void HandleCheckConnectionRequested(KindleEvents.CheckConnectionRequested request)
    {
        _retryAction = request.RetryAction.Some();
        // The event's KindleInfo is already an Option and is copied as is, so a none here clears a
        // device stored earlier.
        _retryKindleInfo = request.KindleInfo;

        // Without a custom message, the title is restored, replacing any earlier custom text.
        Message = request.CustomMessage
                                    .Map(x => x)
                                    .ValueOr(StringResources.KindleCheckConnection_Title);
    }

    public void OnAppear()
    {
    }

    public void OnDisappear()
    {
    }

    public void Dispose()
    {
        // After this, CheckConnectionRequested events no longer update the view model.
        _subscription.Dispose();
    }
}
