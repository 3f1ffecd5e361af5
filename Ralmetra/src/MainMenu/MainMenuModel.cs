using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.Navigation;
using Ralmetra.RateApp;
using Ralmetra.Store;
using static Ralmetra.Mobile.Common.Events.AnalyticsEvents;
using ViewNames = Ralmetra.Constants.Views;

namespace Ralmetra.MainMenu
{
    /// <summary>
    /// The main menu's entries: logging out (back to the welcome page once the user manager has
    /// logged out), synchronizing, the settings, subscription, price list, recommend-to-friends
    /// and legal information screens, reporting an error or writing to support, rating the app and
    /// restoring a subscription. While the menu is active it follows whether a synchronization
    /// runs.
    /// </summary>
    public class MainMenuModel : BindableBase, IMainMenuModel
    {
        private const string SourceView = ViewNames.MainMenuView;

        private readonly IContainer _container;
        private readonly IAppNavigationService _navigationService;
        private readonly IRalmetraDialogService _dialogService;
        private readonly SerialDisposable _activeSubscription = new();
        private MainMenuViewState _viewState;

        public MainMenuModel(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _navigationService = container.Resolve<IAppNavigationService>();
            _dialogService = container.Resolve<IRalmetraDialogService>();
            _viewState = MainMenuViewState.Default(container.Resolve<IPlatformInfo>().AppVersion, false);

            LogoutCommand = new DelegateCommand(Logout);
            SynchronizeCommand = new DelegateCommand(() => Synchronize().Subscribe());
            SynchronizeUntilErrorCommand = new DelegateCommand(() => Synchronize().Repeat().TakeWhile(result => result.HasValue).Subscribe());
            ShowAppSettingsCommand = new DelegateCommand(() => _navigationService.NavigateTo(ViewNames.MainSettingsView).Subscribe());
            ShowSubscriptionMenuCommand = new DelegateCommand(() => _navigationService.NavigateTo(ViewNames.SubscriptionView).Subscribe());
            ShowPriceListCommand = new DelegateCommand(() => _container.Resolve<IStoreNavigationService>().OpenPriceList(SourceView));
            ShowHelpCommand = new DelegateCommand(() => _container.Resolve<IExternalEmailService>().WriteToSupport());
            ShowRecommendToFriendsCommand = new DelegateCommand(() =>
            {
                RecommendToFriendsRequested.Publish();
                _navigationService.NavigateTo(ViewNames.RecommendToFriendsView).Subscribe();
            });
            ShowLegalInformationCommand = new DelegateCommand(() => _navigationService.NavigateTo(ViewNames.AppLegalInfoView).Subscribe());
            ReportErrorCommand = new DelegateCommand(ReportError);
            RateAppCommand = new DelegateCommand(RateApp);
            NavigateToRestoreSubscriptionCommand = new DelegateCommand(() => _container.Resolve<IStoreNavigationService>().TryOpenStoreViewInRestoreMode(SourceView));
        }

        public ICommand LogoutCommand { get; }

        public ICommand SynchronizeCommand { get; }

        public ICommand ShowAppSettingsCommand { get; }

        public ICommand ShowSubscriptionMenuCommand { get; }

        public ICommand ShowPriceListCommand { get; }

        public ICommand ShowHelpCommand { get; }

        public ICommand ShowRecommendToFriendsCommand { get; }

        public ICommand ShowLegalInformationCommand { get; }

        public ICommand ReportErrorCommand { get; }

        public ICommand RateAppCommand { get; }

        public ICommand NavigateToRestoreSubscriptionCommand { get; }

        public ICommand SynchronizeUntilErrorCommand { get; }

        public MainMenuViewState ViewState
        {
            get => _viewState;
            set => SetProperty(ref _viewState, value);
        }

        public void OnBecomeActive()
        {
            _activeSubscription.Disposable = _container.Resolve<ISyncManager>().IsSynchronizing
                .DistinctUntilChanged()
                .ObserveOnUI()
                .Subscribe(isSynchronizing => ViewState = ViewState.WithSynchronizing(isSynchronizing));
        }

        public void OnBecomeInActive()
        {
            _activeSubscription.Disposable = Disposable.Empty;
        }

        private IObservable<Optional.Option<Guid, Mobile.Sync.Errors.SynchronizationError>> Synchronize() =>
            Observable.Defer(() =>
            {
                SyncRequested.Publish();
                return _container.Resolve<ISyncManager>().Synchronize(SyncRequest.SyncAllRequest());
            });

        private void Logout()
        {
            LogoutRequested.Publish();
            LogoutToWelcomeView(_container).Subscribe();
        }

        /// <summary>
        /// Logs the user out, then shows the welcome page; a failed logout is told in a toast. The
        /// wrong-password dialog's log out takes the same way.
        /// </summary>
        public static IObservable<Unit> LogoutToWelcomeView(IContainer container) =>
            container.Resolve<IUserManager>().Logout()
                .ObserveOnUI()
                .Do(result => result.Match(
                    _ => container.Resolve<IAppNavigationService>().ResetNavigationStack(ViewNames.WelcomeView).Subscribe(),
                    _ => container.Resolve<IRalmetraDialogService>().ShowToast(StringResources.LogoutError)))
                .Select(_ => Unit.Default);

        private void ReportError()
        {
            ReportErrorRequested.Publish();
            _dialogService.ShowReportErrorDialog()
                .ObserveOnUI()
                .Subscribe(result =>
                {
                    switch (result)
                    {
                        case ReportErrorResult.SendMessage:
                            ReportErrorSendMessageRequested.Publish();
                            _container.Resolve<IExternalEmailService>().WriteToSupport();
                            break;
                        case ReportErrorResult.SendReport:
                            ReportErrorSendReportRequested.Publish();
                            _container.Resolve<IExternalEmailService>().WriteToSupport();
                            break;
                        default:
                            ReportErrorCancelRequested.Publish();
                            break;
                    }
                });
        }

        private void RateApp()
        {
            _dialogService.ShowRateAppDialog()
                .ObserveOnUI()
                .Subscribe(result =>
                {
                    ManualRateAppDialogResult.Publish(result.ToString());
                    switch (result)
                    {
                        case RateAppResult.Rate:
                            RateAppRateRequested.Publish();
                            _container.Resolve<IRateAppService>().RateApp();
                            break;
                        case RateAppResult.SendFeedback:
                            RateAppSendFeedbackRequested.Publish();
                            _container.Resolve<IExternalEmailService>().WriteToSupport();
                            break;
                        default:
                            RateAppCancelRequested.Publish();
                            break;
                    }
                });
        }
    }
}
