using System.Windows.Input;
using Prism.Commands;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Navigation;
using Ralmetra.Sharing;
using Ralmetra.ViewModels;
using static Ralmetra.Mobile.Common.Events.AnalyticsEvents;

namespace Ralmetra.MainMenu.RecommendToFriends
{
    /// <summary>
    /// Recommending the app to friends: the account's referral link (kept with the subscription
    /// info), copied to the clipboard or shared through the other apps; the how-it-works text is
    /// shown or hidden on request, and closing goes back. Without a referral link there is
    /// nothing to copy or share.
    /// </summary>
    public class RecommendToFriendsViewModel : ViewModelBase, IRecommendToFriendsViewModel
    {
        private readonly IAppNavigationService _navigationService;
        private readonly IClipboardService _clipboardService;
        private readonly IShareService _shareService;
        private bool _showHowItWorksMessage;

        public RecommendToFriendsViewModel(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _navigationService = container.Resolve<IAppNavigationService>();
            _clipboardService = container.Resolve<IClipboardService>();
            _shareService = container.Resolve<IShareService>();
            ReferralUrl = container.Resolve<IRealmFactory>().WithRealm(realm =>
                container.ResolveWithRealm<IUnlimitedInfoRepository>(realm).GetCurrent().ReferralUrl.ValueOr(string.Empty));

            CloseViewCommand = new DelegateCommand(() => _navigationService.GoBack().Subscribe());
            CopyToClipboardCommand = new DelegateCommand(CopyToClipboard, HasReferralUrl);
            InviteFriendsCommand = new DelegateCommand(InviteFriends, HasReferralUrl);
            ToggleHowItWorksCommand = new DelegateCommand(() => ShowHowItWorksMessage = !ShowHowItWorksMessage);
        }

        public ICommand CloseViewCommand { get; }

        public ICommand CopyToClipboardCommand { get; }

        public ICommand InviteFriendsCommand { get; }

        public string ReferralUrl { get; }

        public ICommand ToggleHowItWorksCommand { get; }

        public bool ShowHowItWorksMessage
        {
            get => _showHowItWorksMessage;
            private set => SetProperty(ref _showHowItWorksMessage, value);
        }

        private bool HasReferralUrl() => !string.IsNullOrEmpty(ReferralUrl);

        private void CopyToClipboard()
        {
            CopyToClipboardRequested.Publish();
            _clipboardService.StoreText(ReferralUrl);
        }

        private void InviteFriends()
        {
            ShareReferralUrlViaOtherApps.Publish();
            _shareService.ShareMessage(ReferralUrl);
        }
    }
}
