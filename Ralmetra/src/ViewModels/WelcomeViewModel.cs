using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.Navigation;
using Ralmetra.ViewModels.OnBoarding;
using Prism.Commands;
using Prism.Navigation;

namespace Ralmetra.ViewModels
{
    /// <summary>
    /// The first screen: it starts the app (database and services) while the logo shows, then
    /// leads a stored user to the main screen and anyone else through the welcome slides to
    /// sign-in. A stored user who has update slides to see goes through them first.
    /// </summary>
    public class WelcomeViewModel : ViewModelBase, IWelcomeViewModel
    {
        private readonly IContainer _container;
        private readonly IAppNavigationService _navigationService;
        private readonly IAppIniter _appIniter;
        private readonly IUpdateInfoService _updateInfoService;
        private readonly IAppStateNotificationController _notificationController;
        private readonly IDialogService _dialogService;

        private int _currentScreenNumber;
        private IEnumerable<OnBoardingScreen> _onBoardingScreens = Enumerable.Empty<OnBoardingScreen>();
        private bool _showOnBoarding;
        private bool _initInProgress;
        private bool _isUserStored;

        public WelcomeViewModel(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _navigationService = container.Resolve<IAppNavigationService>();
            _appIniter = container.Resolve<IAppIniter>();
            _updateInfoService = container.Resolve<IUpdateInfoService>();
            _notificationController = container.Resolve<IAppStateNotificationController>();
            _dialogService = container.Resolve<IDialogService>();

            GoBackCommand = new DelegateCommand(GoBack);
            GoNextCommand = new DelegateCommand(GoNext);
        }

        public ICommand GoBackCommand { get; }

        public ICommand GoNextCommand { get; }

        public int CurrentScreenNumber
        {
            get => _currentScreenNumber;
            private set
            {
                if (SetProperty(ref _currentScreenNumber, value))
                {
                    RaisePropertyChanged(nameof(ShowBackButton));
                    RaisePropertyChanged(nameof(ActionTitle));
                }
            }
        }

        public IEnumerable<OnBoardingScreen> OnBoardingScreens
        {
            get => _onBoardingScreens;
            private set => SetProperty(ref _onBoardingScreens, value);
        }

        public bool ShowOnBoarding
        {
            get => _showOnBoarding;
            private set => SetProperty(ref _showOnBoarding, value);
        }

        /// <summary>
        /// Sign-in on the last slide for someone not signed in; on any other slide, going on.
        /// </summary>
        public string ActionTitle => IsLastScreen && !_isUserStored ? StringResources.Login : StringResources.Ok;

        public bool ShowBackButton => CurrentScreenNumber > 0;

        public bool InitInProgress
        {
            get => _initInProgress;
            private set => SetProperty(ref _initInProgress, value);
        }

        private bool IsLastScreen => CurrentScreenNumber >= OnBoardingScreens.Count() - 1;

        /// <summary>
        /// Runs the start each time the screen is shown, so coming back to it decides again.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            InitInProgress = true;
            _appIniter.Init()
                // A sign-in whose resolver changed the country restarts the UI first: its user is stored when it ends.
                .SelectMany(_ => _container.Resolve<IUserManager>().OperationInProgress.FirstAsync(inProgress => !inProgress))
                .Select(_ =>
                {
                    _notificationController.OnAppInitialized();
                    var isUserStored = _container.Resolve<ISettingsReader>().GetSettings(config => config.IsUserLoggedIn);
                    return (isUserStored, screens: _updateInfoService.ProvideUpdateInfo().ToList());
                })
                .RunInTaskObserveOnUI()
                .Subscribe(started => OnAppStarted(started.isUserStored, started.screens), OnAppStartFailed);
        }

        private void OnAppStarted(bool isUserStored, IList<OnBoardingScreen> screens)
        {
            _isUserStored = isUserStored;
            OnBoardingScreens = screens;
            CurrentScreenNumber = 0;
            RaisePropertyChanged(nameof(ActionTitle));
            InitInProgress = false;
            if (isUserStored && screens.Count == 0)
            {
                NavigateToMainView();
                return;
            }

            ShowOnBoarding = true;
        }

        private void OnAppStartFailed(Exception e)
        {
            this.LogError("App start failed", e);
            InitInProgress = false;
            _dialogService.ShowToast(StringResources.ErrorDuringInitialization);
        }

        private void GoBack()
        {
            if (CurrentScreenNumber > 0)
            {
                CurrentScreenNumber--;
            }
        }

        private void GoNext()
        {
            if (InitInProgress)
            {
                return;
            }

            if (!IsLastScreen)
            {
                CurrentScreenNumber++;
            }
            else if (_isUserStored)
            {
                NavigateToMainView();
            }
            else
            {
                _navigationService.NavigateTo(Constants.Views.AppLoginView).Subscribe();
            }
        }

        private void NavigateToMainView() => _navigationService.ResetNavigationStack(Constants.Views.MainView).Subscribe();
    }
}
