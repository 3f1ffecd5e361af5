/*
 * Hosts the app settings screen as three pages (general settings, country and theme) backed by
 * child view models, with ViewIndex 0, 1 or 2 choosing the visible page and Title following it.
 * Page requests from the settings child move ViewIndex forward, and the back command either
 * returns to page 0 or leaves the screen. Leaving, a resolved country address and a CountryChanged
 * event all run ClearSubscriptions. A resolved country also navigates back and asks for a UI
 * restart.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralmetra.Core.Utils.Client.Extensions;
using static Ralmetra.Events.UiEvents;
using Ralmetra.Main;
using static Ralmetra.Mobile.Common.Events.AnalyticsEvents;
using static Ralmetra.Mobile.Common.Events.DomainEvents;
using Ralmetra.Mobile.Common.Requests;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;
using Prism.Commands;
using Prism.Navigation;
using static Ralmetra.Core.Utils.Client.EventsHub;

namespace Ralmetra.MainMenu.Settings
{
    public class MainSettingsViewModel : ViewModelBase, IMainSettingsViewModel
    {
        private readonly IAppNavigationService _navigationService;
        private readonly IMainScreenTabsController _mainScreenTabsController;
        private readonly CompositeDisposable _localSubscriptions = new CompositeDisposable();
        /// <summary>
        /// A SerialDisposable disposes its previous subscription when a new one is assigned, so
        /// setting Disposable.Empty ends the country-resolved subscription.
        /// </summary>
        private readonly SerialDisposable _changeCountrySubscription = new SerialDisposable();
        private string _title;
        private int _viewIndex;

        public MainSettingsViewModel(IContainer container)
        {
            _navigationService = container.Resolve<IAppNavigationService>();
            _mainScreenTabsController = container.Resolve<IMainScreenTabsController>();
            SettingsViewModel = container.Resolve<IAppSettingsViewModel>();
            ChangeCountryViewModel = container.Resolve<IChangeCountryViewModel>();
            ChangeThemeViewModel = container.Resolve<IChangeThemeViewModel>();

            SettingsViewModel.SubSettingsViewRequestStream
                .ObserveOnUI()
                .Subscribe(OnSubSettingsViewKindChanged)
                .DisposeWith(_localSubscriptions);

            // The handler is async, so it returns before OnCountryResolved finishes.
            _changeCountrySubscription.Disposable = ChangeCountryViewModel.CountryAddressResolvedStream
                .ObserveOnUI()
                .Subscribe(async _ => await OnCountryResolved());

            // The theme value is ignored; each theme change republishes the theme-consistent
            // status bar style.
            EventsStream<Microsoft.Maui.ApplicationModel.AppTheme>()
                .ObserveOnUI()
                .Subscribe(appTheme => StatusBarStyleRequested.AppThemeConsistentStatusBar().Publish())
                .DisposeWith(_localSubscriptions);

            Title = StringResources.AppSettings;

            // pushNow pushes the current ViewIndex at once, so Title is set from page 0 right
            // after subscribing.
            this.ObserveForChange(vm => vm.ViewIndex, pushNow: true)
                .RunInUIObserveOnUI()
                .Subscribe(_ => UpdateTitle());

            // After any country change, the composite and the children are torn down, including
            // this subscription.
            EventsStream<CountryChanged>()
                .Subscribe(_ => ClearSubscriptions())
                .DisposeWith(_localSubscriptions);

            EventsStream<KindleConfigRequested>()
                .RunInUIObserveOnUI()
                .Subscribe(HandleKindleConfigRequested)
                .DisposeWith(_localSubscriptions);

            NavigateBackCommand = new DelegateCommand(async () => await NavigateBack());
        }

        private void OnSubSettingsViewKindChanged(SubSettingsViewKind kind)
        {
            switch (kind)
            {
                case SubSettingsViewKind.Country:
                    HandleChangeCountryRequest();
                    break;
                case SubSettingsViewKind.Theme:
                    HandleChangeThemeRequest();
                    break;
                default:
                    // Only Country and Theme are handled; any other kind throws from inside the
                    // stream's handler.
                    throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
            }
        }

        private async Task OnCountryResolved()
        {
            // The country subscription is ended here too, because ClearSubscriptions does not
            // touch it.
            ClearSubscriptions();
            _changeCountrySubscription.Disposable = Disposable.Empty;

            await _navigationService.GoBack(true);
            AppSettingsClosed.Publish();
            // The restart is requested only after the back navigation has been awaited and the
            // closed event sent.
            AppRequests.RestartUiRequest.Publish();
        }

        private void HandleChangeThemeRequest()
        {
            ScreenShown.Publish(Constants.Views.ChangeThemeView);
            ViewIndex = 2;
        }

        /// <summary>
        /// Indexes 0 to 2 map to page titles; any other index keeps the current Title.
        /// </summary>
        private void UpdateTitle() =>
            Title = ViewIndex switch
            {
                0 => StringResources.AppSettings,
                1 => StringResources.AppSettings_Country,
                2 => StringResources.Theme,
                _ => Title
            };

        private void HandleChangeCountryRequest()
        {
            ScreenShown.Publish(Constants.Views.ChangeCountryView);
            ViewIndex = 1;
        }

        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value);
        }

        public IAppSettingsViewModel SettingsViewModel { get; }
        public IChangeCountryViewModel ChangeCountryViewModel { get; }
        public IChangeThemeViewModel ChangeThemeViewModel { get; }
        public ICommand NavigateBackCommand { get; }

        public int ViewIndex
        {
            get => _viewIndex;
            private set => SetProperty(ref _viewIndex, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            StatusBarStyleRequested.AppThemeConsistentStatusBar().Publish();
            ScreenShown.Publish(Constants.Views.MainSettingsView);
        }

        private async Task NavigateBack()
        {
            // On a sub-page, back returns to page 0, but not while the country page is resolving a
            // server address, so the press does nothing then.
            if (ViewIndex > 0)
            {
                if (!ChangeCountryViewModel.IsResolvingServerAddress)
                {
                    ViewIndex = 0;
                }
            }
            else
            {
                ClearSubscriptions();
                _changeCountrySubscription.Disposable = Disposable.Empty;

                // The screen follows the app theme while it is open, and the status bar is set
                // back to dark before leaving.
                StatusBarStyleRequested.AlwaysDarkStatusBar().Publish();
                await _navigationService.GoBack(true);
                AppSettingsClosed.Publish();
            }
        }

        private void ClearSubscriptions()
        {
            // Once disposed, a CompositeDisposable disposes at once anything added to it later, so
            // a repeat call does not bring the subscriptions back.
            _localSubscriptions.Dispose();
            ChangeThemeViewModel.Dispose();
            SettingsViewModel.Clear();
        }

        /// <summary>
        /// On page 0 this leaves the settings screen before switching tabs; on a sub-page the
        /// awaited NavigateBack only returns to page 0, or does nothing while an address is
        /// resolving.
        /// </summary>
        private async void HandleKindleConfigRequested(KindleConfigRequested requestEvent)
        {
            await NavigateBack();
            _mainScreenTabsController.RequestShelvesTabWithKindleConfiguration(MainScreenTab.MainMenu);
        }
    }
}
