using System.Windows.Input;
using Ralmetra.Main;
using Ralmetra.Mobile.IoC;
using Ralmetra.ViewModels;

namespace Ralmetra.MainMenu
{
    /// <summary>
    /// The main menu tab's view model: its entries and state are the menu model's, it is active
    /// while the tab is shown, and the back button goes to the tab the user came from.
    /// </summary>
    public class MainMenuViewModel : ApplicationLifecycleAwareViewModel, IMainMenuViewModel
    {
        private readonly IMainScreenTabsController _tabsController;
        private readonly IMainMenuModel _model;

        public MainMenuViewModel(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _tabsController = container.Resolve<IMainScreenTabsController>();
            _model = container.Resolve<IMainMenuModel>();
            _viewState = _model.ViewState;
        }

        private MainMenuViewState _viewState;

        public ICommand LogoutCommand => _model.LogoutCommand;

        public ICommand SynchronizeCommand => _model.SynchronizeCommand;

        public ICommand ShowAppSettingsCommand => _model.ShowAppSettingsCommand;

        public ICommand ShowSubscriptionMenuCommand => _model.ShowSubscriptionMenuCommand;

        public ICommand ShowPriceListCommand => _model.ShowPriceListCommand;

        public ICommand ShowHelpCommand => _model.ShowHelpCommand;

        public ICommand ShowRecommendToFriendsCommand => _model.ShowRecommendToFriendsCommand;

        public ICommand ShowLegalInformationCommand => _model.ShowLegalInformationCommand;

        public ICommand ReportErrorCommand => _model.ReportErrorCommand;

        public ICommand RateAppCommand => _model.RateAppCommand;

        public ICommand NavigateToRestoreSubscriptionCommand => _model.NavigateToRestoreSubscriptionCommand;

        public ICommand SynchronizeUntilErrorCommand => _model.SynchronizeUntilErrorCommand;

        public MainMenuViewState ViewState
        {
            get => _viewState;
            set
            {
                _model.ViewState = value;
                SetProperty(ref _viewState, value);
            }
        }

        public override void OnBecomeActive()
        {
            base.OnBecomeActive();
            _model.PropertyChanged += OnModelPropertyChanged;
            _model.OnBecomeActive();
        }

        public override void OnBecomeInactive()
        {
            _model.OnBecomeInActive();
            _model.PropertyChanged -= OnModelPropertyChanged;
            base.OnBecomeInactive();
        }

        public void OnBecomeInActive() => OnBecomeInactive();

        /// <summary>
        /// True when the back press was handled (the tabs went back).
        /// </summary>
        public bool OnBackButtonPressed() => _tabsController.GoBack();

        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IMainMenuModel.ViewState))
            {
                SetProperty(ref _viewState, _model.ViewState, nameof(ViewState));
            }
        }
    }
}
