using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Optional;
using Prism.Commands;
using Prism.Navigation;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using static Ralmetra.Events.Shelf.KindleEvents;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Shelf.Kindle.Activation;
using Ralmetra.Shelf.Kindle.AddKindleDevice;
using Ralmetra.Shelf.Kindle.CheckConnection;
using Ralmetra.Shelf.Kindle.ConnectKindle;
using Ralmetra.Shelf.Kindle.DeviceRecycle;
using Ralmetra.Shelf.Kindle.PickDirectory;
using Ralmetra.Shelf.Kindle.SerialNumber;
using Ralmetra.ViewModels;

namespace Ralmetra.Shelf.Kindle
{
    /// <summary>
    /// The Kindle setup wizard: connect the Kindle, pick its folder, give its serial number (add it
    /// when it is another Kindle than the recorded one), activate it (recycling a device slot when
    /// none is free), with the check connection step between whenever the network or server fails.
    /// ViewIndex is the shown step's KindleSubMenuKind. Once the device is configured its folder is
    /// recorded as the Kindle's root and the wizard closes.
    /// </summary>
    public class ConfigureKindleViewModel : ViewModelBase, IConfigureKindleViewModel
    {
        public const string KindleSubMenuKindNav = "KindleSubMenuKind";
        public const string KindleRootPathNav = "KindleRootPath";
        public const string KindleDeviceInfoNav = "KindleDeviceInfo";

        private const int NumberedStepCount = 4;

        private readonly IKindleRealmFactory _kindleRealmFactory;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private Option<string> _rootPath;
        private int _viewIndex;
        private string _stepDescription;

        public ConfigureKindleViewModel(IContainer container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));

            ConnectKindleViewModel = container.Resolve<IConnectKindleViewModel>();
            PickDirectoryViewModel = container.Resolve<IPickDirectoryViewModel>();
            SerialNumberViewModel = container.Resolve<ISerialNumberViewModel>();
            DeviceActivationViewModel = container.Resolve<IDeviceActivationViewModel>();
            DeviceRecycleViewModel = container.Resolve<IDeviceRecycleViewModel>();
            CheckConnectionViewModel = container.Resolve<ICheckConnectionViewModel>();
            AddKindleDeviceViewModel = container.Resolve<IAddKindleDeviceViewModel>();
            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
            CloseViewCommand = new DelegateCommand(ConfigureKindleCloseRequested.Publish);

            ShowStep(KindleSubMenuKind.ConnectDevice);

            PickDirectoryViewModel.PickDirectoryStream.ObserveOnUI().Subscribe(ShowSerialNumber).DisposeWith(_subscriptions);
            SerialNumberViewModel.ActivateDeviceRequestStream.ObserveOnUI().Subscribe(Activate).DisposeWith(_subscriptions);
            SerialNumberViewModel.AddKindleDeviceRequestStream.ObserveOnUI().Subscribe(AddDevice).DisposeWith(_subscriptions);
            AddKindleDeviceViewModel.ActivateDeviceRequestStream.ObserveOnUI().Subscribe(Activate).DisposeWith(_subscriptions);
            Subscribe<NavigateToPickDirectoryRequested>(_ => ShowStep(KindleSubMenuKind.PickDirectory));
            Subscribe<CheckConnectionRequested>(_ => ShowStep(KindleSubMenuKind.CheckConnection));
            Subscribe<CreatorErrorOccured>(_ => StepDescription = string.Empty);
            Subscribe<RetryActivateDevice>(retry => Activate(retry.KindleInfo));
            Subscribe<RecycleDeviceRequested>(request =>
            {
                ShowStep(KindleSubMenuKind.RecycleDevice);
                DeviceRecycleViewModel.SetKindleActivationPayload(request.Payload);
            });
            Subscribe<DeviceConfigured>(_ => OnDeviceConfigured());
        }

        public ICommand CloseViewCommand { get; }

        public int ViewIndex
        {
            get => _viewIndex;
            private set => SetProperty(ref _viewIndex, value);
        }

        public string StepDescription
        {
            get => _stepDescription;
            private set => SetProperty(ref _stepDescription, value);
        }

        public IConnectKindleViewModel ConnectKindleViewModel { get; }

        public IPickDirectoryViewModel PickDirectoryViewModel { get; }

        public ISerialNumberViewModel SerialNumberViewModel { get; }

        public IDeviceActivationViewModel DeviceActivationViewModel { get; }

        public IDeviceRecycleViewModel DeviceRecycleViewModel { get; }

        public ICheckConnectionViewModel CheckConnectionViewModel { get; }

        public IAddKindleDeviceViewModel AddKindleDeviceViewModel { get; }

        /// <summary>
        /// Opens the wizard at the step named under KindleSubMenuKind; the serial number step
        /// needs the Kindle's folder (KindleRootPath), the activation step its device
        /// (KindleDeviceInfo).
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            if (!parameters.TryGetValue(KindleSubMenuKindNav, out KindleSubMenuKind kind))
            {
                return;
            }

            switch (kind)
            {
                case KindleSubMenuKind.SerialNumber:
                    if (!parameters.TryGetValue(KindleRootPathNav, out string rootPath) || string.IsNullOrEmpty(rootPath))
                        throw new ArgumentException($"{KindleRootPathNav} is missing", nameof(parameters));
                    ShowSerialNumber(rootPath);
                    break;
                case KindleSubMenuKind.ActivateDevice:
                    if (!parameters.TryGetValue(KindleDeviceInfoNav, out IKindleDeviceInfo deviceInfo) || deviceInfo == null)
                        throw new ArgumentException($"{KindleDeviceInfoNav} is missing", nameof(parameters));
                    Activate(deviceInfo);
                    break;
                default:
                    ShowStep(kind);
                    break;
            }
        }

        private void Subscribe<TEvent>(Action<TEvent> handle) =>
            EventsHub.EventsStream<TEvent>().ObserveOnUI().Subscribe(handle).DisposeWith(_subscriptions);

        /// <summary>
        /// The numbered steps show "step/count"; the check connection step shows none.
        /// </summary>
        private void ShowStep(KindleSubMenuKind step)
        {
            ViewIndex = (int)step;
            StepDescription = step switch
            {
                KindleSubMenuKind.ConnectDevice => Numbered(1),
                KindleSubMenuKind.PickDirectory => Numbered(2),
                KindleSubMenuKind.SerialNumber or KindleSubMenuKind.AddDevice => Numbered(3),
                KindleSubMenuKind.ActivateDevice or KindleSubMenuKind.RecycleDevice => Numbered(4),
                _ => string.Empty
            };
        }

        private static string Numbered(int step) => $"{step}/{NumberedStepCount}";

        private void ShowSerialNumber(string rootPath)
        {
            _rootPath = rootPath.Some();
            ShowStep(KindleSubMenuKind.SerialNumber);
            SerialNumberViewModel.SetPath(rootPath);
        }

        private void AddDevice(IKindleDeviceInfo deviceInfo)
        {
            ShowStep(KindleSubMenuKind.AddDevice);
            AddKindleDeviceViewModel.SetKindleDeviceInfo(deviceInfo);
        }

        private void Activate(IKindleDeviceInfo deviceInfo)
        {
            ShowStep(KindleSubMenuKind.ActivateDevice);
            DeviceActivationViewModel.ActivateDevice(deviceInfo);
        }

        private void OnDeviceConfigured()
        {
            _rootPath.MatchSome(rootPath => _kindleRealmFactory.UseRepository<IKindleSettingsRepository>(
                repository => repository.KindleConfig.UpdateDeviceRootPath(rootPath)));
            ConfigureKindleCloseRequested.Publish();
        }

        public override void Destroy()
        {
            base.Destroy();
            _subscriptions.Dispose();
            DeviceRecycleViewModel.Dispose();
            CheckConnectionViewModel.Dispose();
        }
    }
}
