using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using Optional;
using Ralmetra.Controls;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.ReportError;
using Ralmetra.I18n;
using Ralmetra.Main;
using Ralmetra.MainMenu;
using Ralmetra.MainMenu.RecommendToFriends;
using Ralmetra.MainMenu.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;
using Ralmetra.Theme;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The menu's pages from their XAML on MenuTests' app (its head: its dialog service, other services
/// as mocks), a user signed in.
/// </summary>
public partial class MenuTests
{
    private static IPopupNavigation Popups => IoCContainer.Instance.Resolve<IPopupNavigation>();

    private static IEnumerable<Element> Descendants(Element element) =>
        ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().SelectMany(child => Descendants(child).Prepend(child));

    private static void Click(Element within, string text) =>
        ((IButtonController)Descendants(within).OfType<Button>().Single(b => b.Text == text && b.IsEnabled)).SendClicked();

    /// <summary>
    /// The menu tab, picked on the main screen.
    /// </summary>
    private View ShowMenu()
    {
        var main = (MainView)((NavigationPage)_app.GetWindow(_app).Page).CurrentPage;
        main.CurrentPage = main.Children[(int)MainScreenTab.MainMenu];
        var menu = main.CurrentView.ValueOr(() => null);
        Assert.IsInstanceOf<MainMenuView>(menu);
        return menu;
    }

    [Test]
    public void SettingsFromTheMenu_ShowTheThemeChoice_AndTheOtherThemePickedIsApplied()
    {
        SignIn();
        _app.NavigateToInitialPage();
        var menu = ShowMenu();

        Click(menu, StringResources.AppSettings);
        var settings = Popups.PopupStack.Last();
        Assert.IsInstanceOf<MainSettingsView>(settings);
        var appSettings = Descendants(settings).OfType<AppSettingsView>().Single();
        var themeRow = Descendants(appSettings).OfType<Grid>().Single(row => row.Children.OfType<VerticalStackLayout>()
            .Any(title => title.Children.OfType<Label>().Any(l => l.Text == StringResources.Theme)));
        CollectionAssert.Contains(Descendants(appSettings).OfType<Label>().Select(l => l.Text),
            string.Format(StringResources.SettingsRemainingPages, Mobile.Common.Data.ChapterLeftDisplayMode.ChapterPercentsCount));
        Click(themeRow, StringResources.SettingsChangeButton);

        var themes = Descendants(settings).OfType<ChangeThemeView>().Single();
        Assert.IsTrue(themes.IsVisible);
        Assert.IsFalse(appSettings.IsVisible);
        var dark = Descendants(themes).OfType<Label>().Single(l => l.Text == StringResources.ThemeDark);
        var choose = dark.GestureRecognizers.OfType<TapGestureRecognizer>().Single();
        choose.Command.Execute(choose.CommandParameter);

        Assert.IsFalse(AppTheme.Current.IsLight);
        Assert.AreEqual(Microsoft.Maui.ApplicationModel.AppTheme.Dark, _app.UserAppTheme);
        Assert.IsTrue(((Grid)dark.Parent).Children.OfType<Label>().Single(l => l != dark).IsVisible);
        Assert.AreEqual(StringResources.ThemeDark, Descendants(themeRow).OfType<Label>().Last().Text);
    }

    [Test]
    public void InputCollectionDialog_RefusesAnEmptyName_ShowingItsErrorUnderTheEntry()
    {
        SignIn();
        _app.NavigateToInitialPage();
        var answered = false;
        using var dialog = IoCContainer.Instance.Resolve<IRalmetraDialogService>().ShowInputCollectionDialog().Subscribe(_ => answered = true);
        var page = Popups.PopupStack.Last();
        Assert.IsInstanceOf<InputCollectionDialogView>(page);
        var name = page.FindByName<MaterialEntry>("CollectionNameEntry");

        name.Text = string.Empty;
        Click(page, StringResources.Ok);

        Assert.IsTrue(name.ShowError);
        Assert.AreEqual(StringResources.BookshelvesEnterCollectionName, name.ErrorText);
        Assert.IsFalse(answered);
        Assert.AreSame(page, Popups.PopupStack.Last());
    }

    [Test]
    public void RecommendToFriendsFromTheMenu_ShowsTheAccountsReferralLink_AndCopiesIt()
    {
        SignIn();
        _app.NavigateToInitialPage();
        const string link = "https://127.0.0.1/ref/reader";
        IoCContainer.Instance.Resolve<IReferralUrlManager>().ProcessReferralUrl(link.Some());
        var menu = ShowMenu();

        Click(menu, new LocalizedTextExtension { Text = "RecommendToFriends" }.ProvideValue(null));
        var navigation = _app.GetWindow(_app).Page.Navigation;
        var page = navigation.ModalStack.LastOrDefault();
        Assert.IsInstanceOf<RecommendToFriendsView>(page);
        Assert.IsTrue(Descendants(page).OfType<Label>().Any(l => l.Text == link));
        Click(page, new LocalizedTextExtension { Text = "RecommendToFriendsCopy" }.ProvideValue(null));
        Click(page, StringResources.close);

        _clipboard.Verify(c => c.StoreText(link));
        Assert.IsEmpty(navigation.ModalStack);
    }

    [Test]
    public void ReportingAnErrorFromTheMenu_SendingAMessage_ClosesTheDialogAndWritesToSupport()
    {
        SignIn();
        _app.NavigateToInitialPage();
        var menu = ShowMenu();

        Click(menu, new LocalizedTextExtension { Text = "ReportError" }.ProvideValue(null));
        var dialog = Popups.PopupStack.LastOrDefault();
        Assert.IsInstanceOf<ReportErrorDialogView>(dialog);
        Click(dialog, StringResources.ContactSupportAction);

        Assert.IsEmpty(Popups.PopupStack);
        _email.Verify(e => e.WriteToSupport());
    }
}
