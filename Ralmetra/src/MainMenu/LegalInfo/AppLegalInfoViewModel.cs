using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using Ralmetra.Browser;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;
using static Ralmetra.Events.UiEvents;

namespace Ralmetra.MainMenu.LegalInfo
{
    /// <summary>
    /// The legal information screen: the list, a document in the browser (regulations, privacy
    /// policy, software licenses) or the delete-account page, one at a time. Back goes from a
    /// document or the delete-account page to the list, and from the list out of the screen. The
    /// page transitions are animated once the screen has appeared, except on e-ink devices.
    /// </summary>
    public class AppLegalInfoViewModel : ViewModelBase, IAppLegalInfoViewModel
    {
        public enum ViewKind
        {
            Legal,
            Browser,
            DeleteAccount
        }

        private readonly IAppNavigationService _navigationService;
        private readonly bool _isEink;
        private readonly CompositeDisposable _subscriptions = new();
        private ViewKind _activeView = ViewKind.Legal;
        private string _title = StringResources.LegalInformation;
        private bool _isAnimationEnabled;

        public AppLegalInfoViewModel(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _navigationService = container.Resolve<IAppNavigationService>();
            _isEink = container.Resolve<IPlatformInfo>().IsSupportedEink;
            LegalInfoViewModel = container.Resolve<ILegalInfoViewModel>();
            BrowserViewModel = container.Resolve<IBrowserActionViewModel>();
            DeleteAccountViewModel = container.Resolve<IDeleteAccountViewModel>();

            LegalInfoViewModel.NavigationRequestStream
                .ObserveOnUI()
                .Subscribe(OnNavigationRequest)
                .DisposeWith(_subscriptions);
            DeleteAccountViewModel.NavigateBackStream
                .ObserveOnUI()
                .Subscribe(_ => ShowList())
                .DisposeWith(_subscriptions);

            NavigateBackCommand = new DelegateCommand(NavigateBack);
            AppearAnimationEndCommand = new DelegateCommand(() => IsAnimationEnabled = !_isEink);
        }

        public ICommand NavigateBackCommand { get; }

        public ViewKind ActiveView
        {
            get => _activeView;
            private set => SetProperty(ref _activeView, value);
        }

        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value);
        }

        public bool IsAnimationEnabled
        {
            get => _isAnimationEnabled;
            private set => SetProperty(ref _isAnimationEnabled, value);
        }

        public ILegalInfoViewModel LegalInfoViewModel { get; }

        public IBrowserActionViewModel BrowserViewModel { get; }

        public IDeleteAccountViewModel DeleteAccountViewModel { get; }

        public ICommand AppearAnimationEndCommand { get; }

        private void OnNavigationRequest(LegalInfoNavigation navigation)
        {
            switch (navigation)
            {
                case LegalInfoNavigation.Regulations:
                    ShowDocument(BrowserAction.Regulations, StringResources.Regulations);
                    break;
                case LegalInfoNavigation.PrivacyPolicy:
                    ShowDocument(BrowserAction.PrivacyPolicy, StringResources.PrivacyPolicy);
                    break;
                case LegalInfoNavigation.SoftwareLicenses:
                    ShowDocument(BrowserAction.SoftwareLicenses, StringResources.SoftwareLicenses);
                    break;
                case LegalInfoNavigation.DeleteAccount:
                    Title = StringResources.DeleteAccountHeader;
                    ActiveView = ViewKind.DeleteAccount;
                    break;
            }
        }

        private void ShowDocument(BrowserAction action, string title)
        {
            BrowserViewModel.OnNavigatedTo(new NavigationParameters
            {
                { "BrowserAction", action },
                { "Title", title }
            });
            Title = title;
            ActiveView = ViewKind.Browser;
        }

        private void ShowList()
        {
            if (ActiveView == ViewKind.Browser)
            {
                BrowserViewModel.Clear();
            }

            Title = StringResources.LegalInformation;
            ActiveView = ViewKind.Legal;
        }

        private void NavigateBack()
        {
            if (ActiveView != ViewKind.Legal)
            {
                ShowList();
                return;
            }

            _navigationService.GoBack()
                .Subscribe(_ => LegalInfoClosed.Publish());
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
            BrowserViewModel.ClearSubscriptions();
        }
    }
}
