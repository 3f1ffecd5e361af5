using System.Reactive;
using System.Reactive.Linq;
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using Optional;
using Prism;
using Prism.Ioc;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Password;
using Ralmetra.Main;
using Ralmetra.MainMenu;
using Ralmetra.MainMenu.LegalInfo;
using Ralmetra.MainMenu.Settings;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.App;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.Domain.Samples;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.UI;
using Ralmetra.Sharing;
using Ralmetra.Theme;
using Ralmetra.ViewModels.OnBoarding;
using Ralmetra.Views;
using StubServer;
using Realms;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The main menu and settings on the app started as the Android head starts it. The other parts
/// (the tabs controller, the user manager, the connection and country
/// services) are mocks registered as the head would register them.
/// </summary>
public partial class MenuTests
{
    private Ralmetra.App _app;
    private readonly Mock<ICountryService> _countryService = new();
    private readonly Mock<IConnectionFactory> _connectionFactory = new();
    private readonly Mock<IClipboardService> _clipboard = new();
    private readonly Mock<IExternalEmailService> _email = new();

    /// <summary>
    /// The Android head's part: the platform, the database, its dialog service (toasts and snack
    /// bars are the platform's) and other services.
    /// </summary>
    private class AndroidHead : AppStartTests.AndroidHead
    {
        private readonly MenuTests _tests;

        public AndroidHead(MenuTests tests) => _tests = tests;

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
            container.RegisterConstant(_tests._countryService.Object);
            container.RegisterConstant(_tests._connectionFactory.Object);
            container.RegisterConstant(Mock.Of<IAppInfoStorage>());
            container.RegisterConstant(Mock.Of<IPublicationContentService>());
            container.RegisterConstant(Mock.Of<ISampleRemoveWorkflow>());
            container.RegisterConstant(Mock.Of<IPublicationFileService>());
            container.RegisterConstant(Mock.Of<Kindle.Sync.IKindleSyncManager>(m => m.IsSynchronizing == Observable.Return(false)));
            container.RegisterConstant(Mock.Of<Kindle.Sync.IKindleTransferManager>(m => m.IsTransferring == Observable.Return(false)));
            var userManager = new Mock<IUserManager>();
            userManager.Setup(u => u.OperationInProgress).Returns(Observable.Return(false));
            userManager.Setup(u => u.Logout()).Returns(Observable.Defer(() =>
            {
                new LogoutWorkflow(IoCContainer.Instance).Logout();
                return Observable.Return(Option.Some<Unit, LogoutError>(Unit.Default));
            }));
            container.RegisterConstant(userManager.Object);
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

    private string _folder;
    private BookServer _server;

    [SetUp]
    public void SetUp()
    {
        _countryService.Reset();
        _connectionFactory.Reset();
        _clipboard.Reset();
        _email.Reset();
        _folder = Directory.CreateTempSubdirectory("menu-books").FullName;
        _server = new BookServer(LocalHttpServer.FreePort(), _folder, "jan", "secret");
        Start(_server);
    }

    [TearDown]
    public void TearDown()
    {
        IoCContainer.Instance.Resolve<IPopupNavigation>().PopAllAsync(false).Wait();
        AppTheme.ThemeFor(UITheme.Light);
        AppStartTests.Stop(_server, _folder);
    }

    private void Start(BookServer server)
    {
        _app = AppStartTests.Start(server, new AndroidHead(this));
        IoCContainer.Instance.Resolve<IAppIniter>().PreInit().Wait();
    }

    private static void SignIn() =>
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((IAppConfig config) =>
            config.SaveSignUpConfig("reader", "secret1", 7, Domain.PLAY, Option.None<string>()));

    private Page Shown => _app.GetWindow(_app).Page is NavigationPage nav
        ? nav.Navigation.ModalStack.LastOrDefault() ?? nav.CurrentPage
        : null;

    [Test]
    public void ChangingTheTheme_AppliesTheDarkColors_AndIsKeptAfterARestart()
    {
        SignIn();
        _app.NavigateToInitialPage();
        var settings = IoCContainer.Instance.Resolve<IMainSettingsViewModel>();

        settings.SettingsViewModel.ToggleThemeCommand.Execute(null);
        settings.ChangeThemeViewModel.ModeSelectedCommand.Execute(settings.ChangeThemeViewModel.Modes.Single(m => m.Item == UITheme.Dark));

        Assert.AreEqual(2, settings.ViewIndex);
        Assert.IsFalse(AppTheme.Current.IsLight);
        Assert.AreEqual(DarkColors.DialogBackground, AppTheme.Current.DialogBackground);
        Assert.AreEqual(Microsoft.Maui.ApplicationModel.AppTheme.Dark, _app.UserAppTheme);

        AppTheme.ThemeFor(UITheme.Light);
        using var restarted = new BookServer(LocalHttpServer.FreePort(), _folder, "jan", "secret");
        Start(restarted);
        _app.NavigateToInitialPage();

        Assert.IsFalse(AppTheme.Current.IsLight);
        Assert.AreEqual(UITheme.Dark, IoCContainer.Instance.Resolve<ISettingsReader>().GetSettings((IAccountSettings a) => a.Theme));
        Assert.IsTrue(IoCContainer.Instance.Resolve<IChangeThemeViewModel>().Modes.Single(m => m.Item == UITheme.Dark).IsSelected);
    }

    [Test]
    public void ChangingTheCountry_StoresTheServerAddressResolvedForIt()
    {
        var germany = new ServerConfig("https://127.0.0.1:1/de/sync", "https://127.0.0.1:1/de/", DateTimeOffset.Now.AddDays(1));
        _countryService.Setup(c => c.ResolveServerAddress(Country.Germany)).Returns(Option.Some<ServerConfig, ResolveServerAddressError>(germany));
        _app.NavigateToInitialPage();
        var settings = IoCContainer.Instance.Resolve<IMainSettingsViewModel>();
        var resolved = settings.ChangeCountryViewModel.CountryAddressResolvedStream.FirstAsync().Timeout(TimeSpan.FromSeconds(60)).Replay();
        resolved.Connect();

        settings.SettingsViewModel.ChangeCountryCommand.Execute(null);
        settings.ChangeCountryViewModel.SwitchToGermanyCommand.Execute(null);
        resolved.Wait();

        var reader = IoCContainer.Instance.Resolve<ISettingsReader>();
        Assert.AreEqual(Country.Germany, reader.GetSettings((IAccountSettings a) => a.Country));
        Assert.AreEqual(germany.SyncAddress, reader.GetSettings((IAppConfig c) => c.ServerAddress));
        Assert.IsTrue(settings.ChangeCountryViewModel.AreGermanySelected);
        _countryService.Verify(c => c.ChangeUiToCountry(Country.Germany));
    }

    [Test]
    public void LoggingOutFromTheMenu_ReturnsToTheWelcomePage_AndClearsTheUsersBooks()
    {
        SignIn();
        var realms = IoCContainer.Instance.Resolve<IRealmFactory>();
        realms.WithRealm(realm => realms.GetRealmRepository<IPublicationWriteRepository>(realm).CreatePublication("Dune"));
        _app.NavigateToInitialPage();
        Assert.IsInstanceOf<MainView>(Shown);

        IoCContainer.Instance.Resolve<IMainMenuViewModel>().LogoutCommand.Execute(null);

        Assert.IsInstanceOf<WelcomeView>(Shown);
        realms.WithRealm(realm =>
        {
            Assert.That(realms.GetRealmRepository<IPublicationRepository>(realm).GetAllPublications(), Is.Empty);
            Assert.That(realms.GetRealmRepository<ISettingsRepository>(realm).AppConfig.IsUserLoggedIn, Is.False);
        });
    }

    [Test]
    public void WrongPasswordDialogOfTheSync_ItsLogOut_ReturnsToTheWelcomePage()
    {
        SignIn();
        _app.NavigateToInitialPage();
        using var syncErrors = new Ralmetra.Sync.SyncErrorHandler(IoCContainer.Instance);
        Mobile.Common.Events.SynchronizeEvents.WrongPasswordError.Publish();
        var dialog = (PasswordActionDialogViewModel)IoCContainer.Instance.Resolve<IPopupNavigation>().PopupStack.Last().BindingContext;

        dialog.Model.RightActionCommand.Execute(null);

        Assert.IsInstanceOf<WelcomeView>(Shown);
    }

    [Test]
    public void DeletingTheAccount_AsksForThePassword_AndRefusesAnEmptyOne()
    {
        SignIn();
        _app.NavigateToInitialPage();
        var deleteAccount = IoCContainer.Instance.Resolve<IDeleteAccountViewModel>();

        deleteAccount.DeleteAccountCommand.Execute(null);
        var dialog = IoCContainer.Instance.Resolve<IPopupNavigation>().PopupStack.LastOrDefault();
        Assert.IsInstanceOf<PasswordActionDialogView>(dialog);
        var password = ((PasswordActionDialogViewModel)dialog.BindingContext).Model;
        password.RightActionCommand.Execute(null);

        Assert.IsTrue(password.HasPasswordError);
        Assert.AreEqual(StringResources.PasswordEmptyWarning, password.PasswordError);
        _connectionFactory.Verify(f => f.CreateCatalogue(), Times.Never);
        Assert.IsTrue(IoCContainer.Instance.Resolve<ISettingsReader>().GetSettings((IAppConfig c) => c.IsUserLoggedIn));
    }

    [Test]
    public void ChangingTheCountry_WhenItsAddressCannotBeResolved_KeepsTheCountryAndAddress()
    {
        _countryService.Setup(c => c.ResolveServerAddress(Country.Germany)).Returns(Option.None<ServerConfig, ResolveServerAddressError>(ResolveServerAddressError.NoNetworkError));
        _app.NavigateToInitialPage();
        var reader = IoCContainer.Instance.Resolve<ISettingsReader>();
        var address = reader.GetSettings((IAppConfig c) => c.ServerAddress);
        var country = IoCContainer.Instance.Resolve<global::Ralmetra.MainMenu.Settings.IChangeCountryViewModel>();
        var done = ((System.ComponentModel.INotifyPropertyChanged)country).PropertyChangedAsObservable()
            .Where(e => e.PropertyName == nameof(global::Ralmetra.MainMenu.Settings.IChangeCountryViewModel.IsResolvingServerAddress) && !country.IsResolvingServerAddress)
            .FirstAsync().Timeout(TimeSpan.FromSeconds(60)).Replay();
        done.Connect();

        country.SwitchToGermanyCommand.Execute(null);
        done.Wait();

        Assert.AreEqual(Country.Poland, reader.GetSettings((IAccountSettings a) => a.Country));
        Assert.AreEqual(address, reader.GetSettings((IAppConfig c) => c.ServerAddress));
        _countryService.Verify(c => c.ChangeUiToCountry(Country.Germany), Times.Never);
    }

    [Test]
    public void PasswordDialog_ItsLeftAction_ClosesItAndGoesBackToTheLegalInformation()
    {
        SignIn();
        _app.NavigateToInitialPage();
        var deleteAccount = IoCContainer.Instance.Resolve<IDeleteAccountViewModel>();
        var wentBack = false;
        using var back = deleteAccount.NavigateBackStream.Subscribe(_ => wentBack = true);
        var popups = IoCContainer.Instance.Resolve<IPopupNavigation>();
        deleteAccount.DeleteAccountCommand.Execute(null);
        var dialog = (PasswordActionDialogViewModel)popups.PopupStack.Last().BindingContext;

        dialog.Model.LeftActionCommand.Execute(null);

        Assert.IsEmpty(popups.PopupStack);
        Assert.IsTrue(wentBack);
    }
}
