using System.Reactive.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using Optional;
using Prism.Ioc;
using Ralmetra.Controls;
using Ralmetra.Core.Comm;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.ReportError;
using Ralmetra.I18n;
using Ralmetra.Main;
using Ralmetra.MainMenu;
using Ralmetra.MainMenu.RecommendToFriends;
using Ralmetra.MainMenu.Settings;
using Ralmetra.Mobile.Common.App;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.Domain.Samples;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.UI;
using Ralmetra.Sharing;
using Ralmetra.Theme;
using StubServer;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The menu's pages from their XAML on the app started as the Android head starts it (the head
/// as in MenuTests: its dialog service, the services of other issues as mocks).
/// </summary>
public partial class MenuPagesTests
{
    private Ralmetra.App _app;
    private string _folder;
    private BookServer _server;
    private readonly Mock<IClipboardService> _clipboard = new();
    private readonly Mock<IExternalEmailService> _email = new();

    private sealed class AndroidHead : AppStartTests.AndroidHead
    {
        private readonly MenuPagesTests _tests;

        public AndroidHead(MenuPagesTests tests) => _tests = tests;

        public override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            base.RegisterTypes(containerRegistry);
            var container = IoCContainer.Instance;
            container.RegisterConstant(_tests._clipboard.Object);
            container.RegisterConstant(Mock.Of<IShareService>());
            container.RegisterConstant(_tests._email.Object);
            var dialogs = new HeadDialogService();
            container.RegisterConstant<IDialogService>(dialogs);
            container.RegisterConstant<IRalmetraDialogService>(dialogs);
            container.RegisterConstant<ISnackBarService>(dialogs);
            container.RegisterConstant(Mock.Of<IBluetoothPermissionService>());
            container.RegisterConstant(Mock.Of<ICountryService>());
            container.RegisterConstant(Mock.Of<IAppInfoStorage>());
            container.RegisterConstant(Mock.Of<IPublicationContentService>());
            container.RegisterConstant(Mock.Of<ISampleRemoveWorkflow>());
            container.RegisterConstant(Mock.Of<IPublicationFileService>());
            container.RegisterConstant(Mock.Of<Kindle.Sync.IKindleSyncManager>(m => m.IsSynchronizing == Observable.Return(false)));
            container.RegisterConstant(Mock.Of<Kindle.Sync.IKindleTransferManager>(m => m.IsTransferring == Observable.Return(false)));
        }
    }

    private sealed class HeadDialogService : DialogService
    {
        public override void ShowToast(string message)
        {
        }

        public override void DismissSnackBar()
        {
        }

        protected override void ShowSnackBar(string message, Option<Action> onCancel, Option<Action> onDismiss)
        {
        }
    }

    [SetUp]
    public void SetUp()
    {
        _clipboard.Reset();
        _email.Reset();
        _folder = Directory.CreateTempSubdirectory("menu-pages").FullName;
        _server = new BookServer(LocalHttpServer.FreePort(), _folder, "jan", "secret");
        _app = AppStartTests.Start(_server, new AndroidHead(this));
        IoCContainer.Instance.Resolve<IAppIniter>().PreInit().Wait();
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((IAppConfig config) =>
            config.SaveSignUpConfig("reader", "secret1", 7, Domain.PLAY, Option.None<string>()));
        _app.NavigateToInitialPage();
    }

    [TearDown]
    public void TearDown()
    {
        Popups.PopAllAsync(false).Wait();
        AppTheme.ThemeFor(UITheme.Light);
        AppStartTests.Stop(_server, _folder);
    }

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
        var menu = ShowMenu();

        Click(menu, StringResources.AppSettings);
        var settings = Popups.PopupStack.Last();
        Assert.IsInstanceOf<MainSettingsView>(settings);
        var appSettings = Descendants(settings).OfType<AppSettingsView>().Single();
        var themeRow = Descendants(appSettings).OfType<Grid>().Single(row => row.Children.OfType<VerticalStackLayout>()
            .Any(title => title.Children.OfType<Label>().Any(l => l.Text == StringResources.Theme)));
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
    }

    [Test]
    public void InputCollectionDialog_RefusesAnEmptyName_ShowingItsErrorUnderTheEntry()
    {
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
        const string link = "https://127.0.0.1/ref/reader";
        IoCContainer.Instance.Resolve<IReferralUrlManager>().ProcessReferralUrl(link.Some());
        var menu = ShowMenu();

        Click(menu, new LocalizedText { Text = "RecommendToFriends" }.ProvideValue(null));
        var navigation = _app.GetWindow(_app).Page.Navigation;
        var page = navigation.ModalStack.LastOrDefault();
        Assert.IsInstanceOf<RecommendToFriendsView>(page);
        Assert.IsTrue(Descendants(page).OfType<Label>().Any(l => l.Text == link));
        Click(page, new LocalizedText { Text = "RecommendToFriendsCopy" }.ProvideValue(null));
        Click(page, StringResources.close);

        _clipboard.Verify(c => c.StoreText(link));
        Assert.IsEmpty(navigation.ModalStack);
    }

    [Test]
    public void ReportingAnErrorFromTheMenu_SendingAMessage_ClosesTheDialogAndWritesToSupport()
    {
        var menu = ShowMenu();

        Click(menu, new LocalizedText { Text = "ReportError" }.ProvideValue(null));
        var dialog = Popups.PopupStack.LastOrDefault();
        Assert.IsInstanceOf<ReportErrorDialogView>(dialog);
        Click(dialog, StringResources.ContactSupportAction);

        Assert.IsEmpty(Popups.PopupStack);
        _email.Verify(e => e.WriteToSupport());
    }
}
