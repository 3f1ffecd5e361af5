using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Ralmetra.Controls.Converters;
using Ralmetra.I18n;
using Ralmetra.Mobile.Localization;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.MainMenu;

/// <summary>
/// The main menu tab (no XAML): one entry per command of IMainMenuViewModel, the synchronization
/// busy (and its entry off) while one runs, and the app's version.
/// </summary>
public class MainMenuView : MainScreenTabPage
{
    public MainMenuView(IMainMenuViewModel viewModel)
    {
        BindingContext = viewModel;

        var synchronize = Entry(StringResources.SettingsSynchronize, nameof(IMainMenuViewModel.SynchronizeCommand));
        synchronize.SetBinding(IsEnabledProperty, new Binding($"{nameof(IMainMenuViewModel.ViewState)}.{nameof(MainMenuViewState.IsSynchronizing)}", converter: new InvertedBooleanValueConverter()));
        var synchronizing = new ActivityIndicator();
        synchronizing.SetBinding(ActivityIndicator.IsRunningProperty, $"{nameof(IMainMenuViewModel.ViewState)}.{nameof(MainMenuViewState.IsSynchronizing)}");
        synchronizing.SetBinding(IsVisibleProperty, $"{nameof(IMainMenuViewModel.ViewState)}.{nameof(MainMenuViewState.IsSynchronizing)}");

        var version = new Label { FontSize = 12, HorizontalOptions = LayoutOptions.Center };
        version.SetBinding(Label.TextProperty, new Binding($"{nameof(IMainMenuViewModel.ViewState)}.{nameof(MainMenuViewState.AppVersion)}", stringFormat: StringResources.SettingsAppVersion));

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(20, 10),
                Spacing = 8,
                Children =
                {
                    new HorizontalStackLayout { Spacing = 8, Children = { synchronize, synchronizing } },
                    Entry(StringResources.AppSettings, nameof(IMainMenuViewModel.ShowAppSettingsCommand)),
                    Entry(StringResources.SubscriptionMenu, nameof(IMainMenuViewModel.ShowSubscriptionMenuCommand)),
                    Entry(LocalizedTextExtension.Get("PriceList"), nameof(IMainMenuViewModel.ShowPriceListCommand)),
                    Entry(LocalizedTextExtension.Get("RestoreSubscription"), nameof(IMainMenuViewModel.NavigateToRestoreSubscriptionCommand)),
                    Entry(LocalizedTextExtension.Get("RecommendToFriends"), nameof(IMainMenuViewModel.ShowRecommendToFriendsCommand)),
                    Entry(LocalizedTextExtension.Get("RateApp"), nameof(IMainMenuViewModel.RateAppCommand)),
                    Entry(StringResources.ContactBok, nameof(IMainMenuViewModel.ShowHelpCommand)),
                    Entry(LocalizedTextExtension.Get("ReportError"), nameof(IMainMenuViewModel.ReportErrorCommand)),
                    Entry(StringResources.LegalInformation, nameof(IMainMenuViewModel.ShowLegalInformationCommand)),
                    Entry(StringResources.log_out, nameof(IMainMenuViewModel.LogoutCommand)),
                    version,
                }
            }
        };
    }

    private static Button Entry(string text, string commandPath)
    {
        var entry = new Button { Text = text, HorizontalOptions = LayoutOptions.Start };
        entry.SetBinding(Button.CommandProperty, commandPath);
        return entry;
    }
}
