using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Windows.Input;
using Optional;
using Prism.Commands;
using Prism.Mvvm;
using Ralmetra.Browser;
using static Ralmetra.Events.Shelf.KindleEvents;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Mobile.Localization;
using Ralmetra.Navigation;

namespace Ralmetra.Shelf.Kindle.SerialNumber
{
    /// <summary>
    /// Setup step that ties the Kindle's serial number to its folder: a serial file already in the
    /// folder is taken at once; otherwise the user enters (or detects over USB) the serial, which
    /// is stored in the folder. A Kindle other than the one recorded is added first, any other is
    /// activated.
    /// </summary>
    public class SerialNumberViewModel : BindableBase, ISerialNumberViewModel
    {
        public const int InformationViewIndex = 0;
        public const int SerialNumberNotFoundViewIndex = 1;

        private readonly IKindleSerialNumberManager _serialNumberManager;
        private readonly IAppNavigationService _navigationService;
        private readonly IKindleRealmFactory _kindleRealmFactory;
        private readonly ISubject<IKindleDeviceInfo> _activateDeviceRequests = new Subject<IKindleDeviceInfo>();
        private readonly ISubject<IKindleDeviceInfo> _addKindleDeviceRequests = new Subject<IKindleDeviceInfo>();
        private Option<string> _path;
        private string _serialNumber;
        private Option<string> _errorMessage;
        private int _viewIndex = InformationViewIndex;
        private KindleViewState _viewState = KindleViewState.Default;

        public SerialNumberViewModel(IContainer container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));

            _serialNumberManager = container.Resolve<IKindleSerialNumberManager>();
            _navigationService = container.Resolve<IAppNavigationService>();
            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
            ShowInstructionsCommand = new DelegateCommand<IActionButtonInfo>(info => _navigationService.ShowInstructions(info, BrowserAction.SerialNumberKindleInstructions));
            DetectSerialNumberCommand = new DelegateCommand<IActionButtonInfo>(DetectSerialNumber);
            ButtonClickCommand = new DelegateCommand<IActionButtonInfo>(UseSerialNumber);
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value);
        }

        public Option<string> ErrorMessage
        {
            get => _errorMessage;
            private set => SetProperty(ref _errorMessage, value);
        }

        public int ViewIndex
        {
            get => _viewIndex;
            private set => SetProperty(ref _viewIndex, value);
        }

        public KindleViewState ViewState
        {
            get => _viewState;
            private set => SetProperty(ref _viewState, value);
        }

        public ICommand ShowInstructionsCommand { get; }

        public ICommand DetectSerialNumberCommand { get; }

        public ICommand ButtonClickCommand { get; }

        public IObservable<IKindleDeviceInfo> ActivateDeviceRequestStream => _activateDeviceRequests.AsObservable();

        public IObservable<IKindleDeviceInfo> AddKindleDeviceRequestStream => _addKindleDeviceRequests.AsObservable();

        public void SetPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(path));
            }

            _path = path.Some();
            _serialNumberManager.ReadSerialNumberFromFile(path).MatchSome(Request);
        }

        private void UseSerialNumber(IActionButtonInfo actionButtonInfo)
        {
            actionButtonInfo.PublishClickedEvent();

            KindleDeviceSerialNumber serialNumber;
            try
            {
                serialNumber = KindleDeviceSerialNumber.Create(SerialNumber);
            }
            catch (ArgumentException e)
            {
                ErrorMessage = e.Message.Some();
                return;
            }

            ErrorMessage = Option.None<string>();
            _path.FlatMap(path => _serialNumberManager.StoreSerialNumberInFile(path, serialNumber))
                .Match(
                    datFilePath => Request(new KindleDeviceInfo(serialNumber, datFilePath)),
                    () => ErrorMessage = StringResources.KindleUnexpectedErrorOccured.Some());
        }

        /// <summary>
        /// A Kindle is recorded under another serial: the new one is added (it takes the recorded
        /// one's place) before it is activated.
        /// </summary>
        private void Request(KindleDeviceInfo deviceInfo)
        {
            var storedSerialNumber = _kindleRealmFactory.UseRepository<IKindleSettingsRepository, Option<string>>(
                repository => repository.KindleConfig.SerialNumber);
            var isOtherKindle = storedSerialNumber.Exists(serial => serial != (string)deviceInfo.SerialNumber);
            (isOtherKindle ? _addKindleDeviceRequests : _activateDeviceRequests).OnNext(deviceInfo);
        }

        private void DetectSerialNumber(IActionButtonInfo actionButtonInfo)
        {
            actionButtonInfo.PublishClickedEvent();
            ViewState = ViewState.WithProgressState(true);
            _serialNumberManager.DetectSerialNumber()
                .ToObservable()
                .ObserveOnUI()
                .Subscribe(detected => detected.Match(
                    serialNumber =>
                    {
                        SerialNumber = serialNumber;
                        ViewState = KindleViewState.Default;
                        ViewIndex = InformationViewIndex;
                    },
                    () =>
                    {
                        ViewState = KindleViewState.Default.WithErrorState(true);
                        ViewIndex = SerialNumberNotFoundViewIndex;
                        CreatorErrorOccured.Publish();
                    }));
        }

        public void OnAppear()
        {
        }

        public void OnDisappear()
        {
        }
    }
}
