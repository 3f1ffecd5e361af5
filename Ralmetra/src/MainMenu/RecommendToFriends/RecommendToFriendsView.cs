using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.I18n;
using Ralmetra.Mobile.Localization;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.MainMenu.RecommendToFriends;

/// <summary>
/// The recommend-to-friends page (no XAML): the referral link with its copy and invite buttons,
/// the how-it-works text shown on request, and the close button (back closes too).
/// </summary>
public class RecommendToFriendsView : ContentPage
{
    private readonly IRecommendToFriendsViewModel _viewModel;

    public RecommendToFriendsView(IRecommendToFriendsViewModel viewModel)
    {
        BindingContext = _viewModel = viewModel;
        Title = LocalizedTextExtension.Get("RecommendToFriends");

        var link = new Label { FontSize = 16 };
        link.SetBinding(Label.TextProperty, nameof(IRecommendToFriendsViewModel.ReferralUrl));

        var howItWorks = new Label { Text = LocalizedTextExtension.Get("RecommendToFriendsHowItWorksMessage"), FontSize = 14 };
        howItWorks.SetBinding(IsVisibleProperty, nameof(IRecommendToFriendsViewModel.ShowHowItWorksMessage));

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(20),
                Spacing = 12,
                Children =
                {
                    new Label { Text = Title, FontSize = 20 },
                    link,
                    Action(LocalizedTextExtension.Get("RecommendToFriendsCopy"), nameof(IRecommendToFriendsViewModel.CopyToClipboardCommand)),
                    Action(LocalizedTextExtension.Get("RecommendToFriendsInvite"), nameof(IRecommendToFriendsViewModel.InviteFriendsCommand)),
                    Action(LocalizedTextExtension.Get("RecommendToFriendsHowItWorks"), nameof(IRecommendToFriendsViewModel.ToggleHowItWorksCommand)),
                    howItWorks,
                    Action(StringResources.close, nameof(IRecommendToFriendsViewModel.CloseViewCommand)),
                }
            }
        };
    }

    protected override bool OnBackButtonPressed()
    {
        _viewModel.CloseViewCommand.Execute(null);
        return true;
    }

    private static Button Action(string text, string commandPath)
    {
        var action = new Button { Text = text };
        action.SetBinding(Button.CommandProperty, commandPath);
        return action;
    }
}
