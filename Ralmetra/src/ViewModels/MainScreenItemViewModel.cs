using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Main;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Mobile.Kindle.Events;

namespace Ralmetra.ViewModels
{
    /// <summary>
    /// Base of the main screen's tab view models: while the tab is active, a Kindle plugged into
    /// the phone (on an OS that supports it) leads to the shelves tab with the Kindle
    /// configuration, unless a dialog is shown; the back press goes to the tabs controller.
    /// </summary>
    public abstract class MainScreenItemViewModel : ApplicationLifecycleAwareViewModel
    {
        private readonly IMainScreenTabsController _tabsController;
        private readonly IKindleAvailabilityService _kindleAvailabilityService;
        private readonly IKindleDeviceDetector _kindleDeviceDetector;
        private readonly IRalmetraDialogService _dialogService;
        private readonly SerialDisposable _usbSubscription = new SerialDisposable();

        protected MainScreenItemViewModel(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _tabsController = container.Resolve<IMainScreenTabsController>();
            _kindleAvailabilityService = container.Resolve<IKindleAvailabilityService>();
            _kindleDeviceDetector = container.Resolve<IKindleDeviceDetector>();
            _dialogService = container.Resolve<IRalmetraDialogService>();
        }

        /// <summary>
        /// The main screen tab this view model stands for (where the Kindle configuration came from).
        /// </summary>
        protected abstract MainScreenTab Tab { get; }

        public virtual bool OnBackButtonPressed() => _tabsController.GoBack();

        public override void OnBecomeActive()
        {
            base.OnBecomeActive();
            _usbSubscription.Disposable = EventsHub.EventsStream<UsbEvents.DeviceAttached>()
                .Where(e => _kindleAvailabilityService.IsSupportedMobileOs() && _kindleDeviceDetector.IsValidVendorId(e.VendorId))
                .Where(_ => _dialogService.CanConfigureKindleDialogBeOpened() && _kindleDeviceDetector.IsDeviceAttached())
                .Subscribe(_ => _tabsController.RequestShelvesTabWithKindleConfiguration(Tab));
        }

        public override void OnBecomeInactive()
        {
            _usbSubscription.Disposable = null;
            base.OnBecomeInactive();
        }

        public override void Destroy()
        {
            _usbSubscription.Dispose();
            base.Destroy();
        }
    }
}
