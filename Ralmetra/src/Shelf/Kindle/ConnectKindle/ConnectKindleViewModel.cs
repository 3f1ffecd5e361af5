using System;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Ralmetra.Browser;
using static Ralmetra.Events.Shelf.KindleEvents;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Navigation;

namespace Ralmetra.Shelf.Kindle.ConnectKindle
{
    /// <summary>
    /// First setup step: checks that the Kindle is attached. Attached (or not detectable on this
    /// device), the wizard goes on to picking its folder; not attached, the device-not-found view
    /// is shown until a retry finds it.
    /// </summary>
    public class ConnectKindleViewModel : BindableBase, IConnectKindleViewModel
    {
        public const int InformationViewIndex = 0;
        public const int DeviceNotFoundViewIndex = 1;

        private readonly IKindleDeviceDetector _kindleDeviceDetector;
        private readonly IAppNavigationService _navigationService;
        private KindleViewState _viewState = KindleViewState.Default;
        private int _viewIndex = InformationViewIndex;

        public ConnectKindleViewModel(IContainer container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));

            _kindleDeviceDetector = container.Resolve<IKindleDeviceDetector>();
            _navigationService = container.Resolve<IAppNavigationService>();
            ButtonClickCommand = new DelegateCommand<IActionButtonInfo>(CheckDevice);
            ShowInstructionsCommand = new DelegateCommand<IActionButtonInfo>(info => _navigationService.ShowInstructions(info, BrowserAction.ConnectKindleInstructions));
        }

        public KindleViewState ViewState
        {
            get => _viewState;
            private set => SetProperty(ref _viewState, value);
        }

        public int ViewIndex
        {
            get => _viewIndex;
            private set => SetProperty(ref _viewIndex, value);
        }

        public ICommand ButtonClickCommand { get; }

        public ICommand ShowInstructionsCommand { get; }

        private void CheckDevice(IActionButtonInfo actionButtonInfo)
        {
            actionButtonInfo.PublishClickedEvent();
            ViewState = ViewState.WithProgressState(true);

            var found = !_kindleDeviceDetector.CanDetect || _kindleDeviceDetector.IsDeviceAttached();
            ViewState = KindleViewState.Default.WithErrorState(!found);
            if (found)
            {
                ViewIndex = InformationViewIndex;
                NavigateToPickDirectoryRequested.Publish();
            }
            else
            {
                ViewIndex = DeviceNotFoundViewIndex;
                CreatorErrorOccured.Publish();
            }
        }

        public void OnAppear()
        {
        }

        public void OnDisappear()
        {
        }
    }
}
