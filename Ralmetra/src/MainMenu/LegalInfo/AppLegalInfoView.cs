using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Browser;
using Ralmetra.Controls.Converters;
using Ralmetra.Mobile.Localization;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.MainMenu.LegalInfo;

/// <summary>
/// The legal information screen (no XAML): under its title and back button, the one part the
/// view model's ActiveView names: the list of legal documents (and delete account when allowed),
/// a document in the web view of the browser view model, or DeleteAccountView. Back goes through
/// NavigateBackCommand.
/// </summary>
public class AppLegalInfoView : ContentPage, IDisposable
{
    private readonly IAppLegalInfoViewModel _viewModel;
    private readonly DeleteAccountView _deleteAccount;

    public AppLegalInfoView(IAppLegalInfoViewModel viewModel)
    {
        BindingContext = _viewModel = viewModel;
        this.SetBinding(TitleProperty, nameof(IAppLegalInfoViewModel.Title));

        var title = new Label { FontSize = 20, VerticalOptions = LayoutOptions.Center };
        title.SetBinding(Label.TextProperty, nameof(IAppLegalInfoViewModel.Title));
        var header = new HorizontalStackLayout
        {
            Padding = new Thickness(20, 10),
            Spacing = 12,
            Children = { Action(StringResources.close, nameof(IAppLegalInfoViewModel.NavigateBackCommand)), title }
        };

        var deleteAccountEntry = Action(StringResources.DeleteAccountHeader, LegalInfo(nameof(ILegalInfoViewModel.OpenDeleteAccountViewCommand)));
        deleteAccountEntry.SetBinding(IsVisibleProperty, LegalInfo(nameof(ILegalInfoViewModel.CanDeleteAccount)));
        var list = new VerticalStackLayout
        {
            Padding = new Thickness(20, 10),
            Spacing = 8,
            Children =
            {
                Action(StringResources.Regulations, LegalInfo(nameof(ILegalInfoViewModel.ShowRegulationCommand))),
                Action(StringResources.PrivacyPolicy, LegalInfo(nameof(ILegalInfoViewModel.ShowPrivacyPolicyCommand))),
                Action(StringResources.SoftwareLicenses, LegalInfo(nameof(ILegalInfoViewModel.ShowSoftwareLicensesCommand))),
                deleteAccountEntry,
            }
        };

        var browser = new Grid { BindingContext = viewModel.BrowserViewModel };
        var webView = new WebView();
        webView.SetBinding(WebView.SourceProperty, nameof(IBrowserActionViewModel.Source));
        webView.Navigated += (_, _) => viewModel.BrowserViewModel.NavigatedCommand.Execute(null);
        // With no connection the document is not chosen yet (Source null): retry loads it.
        var retry = Action(StringResources.Retry, nameof(IBrowserActionViewModel.LoadTargetUrlCommand));
        retry.HorizontalOptions = LayoutOptions.Center;
        retry.VerticalOptions = LayoutOptions.Center;
        retry.SetBinding(IsVisibleProperty, nameof(IBrowserActionViewModel.Source), converter: new NullToBoolConverter { PositiveValue = false, NegativeValue = true });
        browser.Children.Add(webView);
        browser.Children.Add(retry);

        _deleteAccount = new DeleteAccountView { BindingContext = viewModel.DeleteAccountViewModel };

        var parts = new Grid
        {
            Children =
            {
                ShownFor(new ScrollView { Content = list }, AppLegalInfoViewModel.ViewKind.Legal),
                ShownFor(browser, AppLegalInfoViewModel.ViewKind.Browser),
                ShownFor(_deleteAccount, AppLegalInfoViewModel.ViewKind.DeleteAccount),
            }
        };
        Grid.SetRow(parts, 1);

        Content = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) },
            Children = { header, parts }
        };
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The page appears with no animation of its own, so its appear animation has ended here.
        _viewModel.AppearAnimationEndCommand.Execute(null);
    }

    protected override bool OnBackButtonPressed()
    {
        _viewModel.NavigateBackCommand.Execute(null);
        return true;
    }

    public void Dispose()
    {
        _deleteAccount.Dispose();
    }

    private static string LegalInfo(string member) => $"{nameof(IAppLegalInfoViewModel.LegalInfoViewModel)}.{member}";

    /// <summary>
    /// The part is visible only while the view model's ActiveView is kind (bound to this page's
    /// view model, whatever the part's own binding context).
    /// </summary>
    private T ShownFor<T>(T part, AppLegalInfoViewModel.ViewKind kind) where T : View
    {
        part.IsVisible = false;
        part.Triggers.Add(new DataTrigger(typeof(View))
        {
            Binding = new Binding(nameof(IAppLegalInfoViewModel.ActiveView), source: _viewModel),
            Value = kind,
            Setters = { new Setter { Property = IsVisibleProperty, Value = true } }
        });
        return part;
    }

    private static Button Action(string text, string commandPath)
    {
        var action = new Button { Text = text, HorizontalOptions = LayoutOptions.Start };
        action.SetBinding(Button.CommandProperty, commandPath);
        return action;
    }
}
