/*
 * Referral screen: a referral URL, commands to copy to the clipboard, invite friends and close,
 * and a toggle for a how-it-works message.
 */
using System.Windows.Input;

namespace Ralmetra.MainMenu.RecommendToFriends
{
    public interface IRecommendToFriendsViewModel
    {
        ICommand CloseViewCommand { get; }

        ICommand CopyToClipboardCommand { get; }

        ICommand InviteFriendsCommand { get; }

        string ReferralUrl { get; }

        ICommand ToggleHowItWorksCommand { get; }

        bool ShowHowItWorksMessage { get; }
    }
}
