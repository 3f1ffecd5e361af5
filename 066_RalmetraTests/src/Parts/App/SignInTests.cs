using System.Reactive.Linq;
using Microsoft.Maui.Controls;
using Optional;
using Prism.Ioc;
using Ralmetra.Api.Auth.Client;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Dialogs;
using Ralmetra.Main;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Properties;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Navigation;
using Ralmetra.SignIn;
using Ralmetra.ViewModels;
using Mopups.Services;
using Ralmetra.ChooseCountry;
using Ralmetra.Dialogs.ChooseCountry;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Views;
using Realms;
using StubServer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// Sign-in from the login page of the app as the Android head starts it, against the book service
/// stand-in (account jan / secret); the country choice of a first start.
/// </summary>
public class SignInTests
{
    /// <summary>
    /// The app start's database: the factories that read settings keep the first one they are given.
    /// </summary>
    private static IRealmConfig Database => AppStartTests.Database;

    private string _books;
    private BookServer _server;
    private Head _head;
    private Ralmetra.App _app;

    /// <summary>
    /// The Android head of the app start, and what the app does not register yet: connections to
    /// the stand-in, network state, country service, the pre-activation cleanup (055's module), the
    /// referral and resolver properties (no implementation), the log.
    /// </summary>
    private class Head : AppStartTests.AndroidHead
    {
        private readonly int _port;

        public Head(int port) => _port = port;

        public Mock<IConnectionFactory> Connections { get; } = new();

        public Mock<ICountryService> Countries { get; } = new();

        public Mock<IDialogService> Dialogs { get; } = new();

        public override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            base.RegisterTypes(containerRegistry);
            var container = IoCContainer.Instance;
            container.RegisterConstant(Mock.Of<ILogService>());
            container.RegisterConstant(Dialogs.Object);
            Connections.Setup(f => f.CreateResolver()).Returns(() => new ResolverClient($"http://127.0.0.1:{_port}"));
            Connections.Setup(f => f.CreateCore()).Returns(() =>
                (IExtendedCoreConnection)new Mock<CoreWrapper>("127.0.0.1", _port, "/svc/sync/core.aspx") { CallBase = true }.As<IExtendedCoreConnection>().Object);
            container.RegisterConstant(Connections.Object);
            container.RegisterConstant(Mock.Of<IConnectivity>(c => c.IsConnected));
            container.RegisterConstant(Countries.Object);
            container.RegisterConstant(Mock.Of<IPreactivationCleanupWorkflow>());
            container.RegisterConstant(Mock.Of<IReferralUrlManager>());
            container.RegisterConstant(Mock.Of<IResolverProperties>());
        }
    }

    [SetUp]
    public void SetUp()
    {
        _books = Directory.CreateTempSubdirectory("sign-in").FullName;
        _server = new BookServer(LocalHttpServer.FreePort(), _books, "jan", "secret");
        _server.Start();
        UiThread.Install();
        ImmediateScheduleProvider.Instance.Init(true);
        AccountSettings.DefaultCountry = Ralmetra.Mobile.I18n.Country.Poland;
        ContainerIniter.Setup();
        ContainerIniter.RegisterCommonDependencies();
        _head = new Head(_server.Port);
        _app = new Ralmetra.App(_head);
        Application.Current = _app;
        _head.Init().Wait();
        // The app's own server-address setting points at the stand-in, as the resolver answers.
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((IAppConfig config) =>
            config.SaveServerConfig(new ServerConfig(_server.Address, _server.Address, DateTimeOffset.Now.AddDays(1))));
    }

    [TearDown]
    public void TearDown()
    {
        Realm.DeleteRealm(Database.RealmConfiguration);
        Application.Current = null;
        _server.Dispose();
        Directory.Delete(_books, true);
    }

    private Page Shown => _app.GetWindow(_app).Page is NavigationPage nav
        ? nav.Navigation.ModalStack.LastOrDefault() ?? nav.CurrentPage
        : null;

    private static ISettingsReader Settings => IoCContainer.Instance.Resolve<ISettingsReader>();

    private static bool IsUserStored => Settings.GetSettings(config => config.IsUserLoggedIn);

    /// <summary>
    /// The welcome screen leads a new user to the sign-in screen; its login form.
    /// </summary>
    private ILoginViewModel OpenLoginPage()
    {
        _app.NavigateToInitialPage();
        ((IWelcomeViewModel)Shown.BindingContext).GoNextCommand.Execute(null);
        Assert.IsInstanceOf<AppLoginView>(Shown);
        return ((IAppLoginViewModel)Shown.BindingContext).LoginViewModel;
    }

    private static async Task WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
        {
            await Task.Delay(50);
        }
    }

    [Test]
    public async Task LoginWithTheAccount_ReachesTheMainScreen_AndStoresTheUser()
    {
        var login = OpenLoginPage();

        login.Login = "jan";
        login.Password = "secret";
        login.SignInCommand.Execute(null);
        await WaitFor(() => Shown is MainView);

        Assert.IsInstanceOf<MainView>(Shown);
        Assert.IsTrue(IsUserStored);
        Assert.AreEqual("jan", Settings.GetSettings(config => config.UserName.ValueOr(string.Empty)));
    }

    [Test]
    public async Task WrongPassword_ShowsTheInvalidLoginText_AndStaysOnTheLoginPage()
    {
        var login = OpenLoginPage();

        login.Login = "jan";
        login.Password = "wrong";
        login.SignInCommand.Execute(null);
        await WaitFor(() => login.HasPasswordError);

        Assert.AreEqual(StringResources.LoginInvalidErrorOrPassword, login.PasswordErrorText);
        Assert.IsInstanceOf<AppLoginView>(Shown);
        Assert.IsFalse(IsUserStored);
    }

    [Test]
    public void EmptyEmail_IsRefusedWithItsWarning_AndNothingIsSent()
    {
        var login = OpenLoginPage();

        login.Login = "";
        login.Password = "secret";
        login.SignInCommand.Execute(null);

        Assert.AreEqual(StringResources.LoginEmptyWarning, login.LoginErrorText);
        Assert.IsFalse(login.HasPasswordError);
        _head.Connections.Verify(f => f.CreateResolver(), Times.Never);
        Assert.IsFalse(IsUserStored);
    }

    /// <summary>
    /// The country choice screen after the start, its country dialog answered with Germany.
    /// </summary>
    private async Task<IChooseCountryViewModel> ChooseGermany()
    {
        _app.NavigateToInitialPage();
        await IoCContainer.Instance.Resolve<IAppNavigationService>().NavigateTo(Ralmetra.Constants.Views.ChooseCountryView);
        var choice = (IChooseCountryViewModel)Shown.BindingContext;
        choice.ShowDialogCommand.Execute(null);
        await WaitFor(() => MopupService.Instance.PopupStack.Any());
        ((IChooseCountryContentViewModel)MopupService.Instance.PopupStack.Last().BindingContext).ChooseGermanyCommand.Execute(null);
        await WaitFor(() => choice.ChosenCountry.HasValue);
        return choice;
    }

    [Test]
    public async Task ChosenCountry_ResolvesItsServer_IsKept_AndTheAppStartsAgain()
    {
        var germanServer = new ServerConfig("sync.example.de", "base.example.de", DateTimeOffset.Now.AddDays(1));
        _head.Countries.Setup(c => c.ResolveServerAddress(Country.Germany)).Returns(Option.Some<ServerConfig, ResolveServerAddressError>(germanServer));
        var choice = await ChooseGermany();

        choice.GoNextCommand.Execute(null);
        await WaitFor(() => Shown is WelcomeView);

        Assert.IsInstanceOf<WelcomeView>(Shown);
        Assert.IsEmpty(MopupService.Instance.PopupStack);
        Assert.AreEqual(Country.Germany, Settings.GetSettings((IAccountSettings settings) => settings.Country));
        Assert.AreEqual("base.example.de", Settings.GetSettings((IAppConfig config) => config.BaseAddress));
        _head.Countries.Verify(c => c.ChangeUiToCountry(Country.Germany));
    }

    [Test]
    public async Task CountryWhoseServerIsNotResolved_IsNotKept_AndTheUserIsTold()
    {
        _head.Countries.Setup(c => c.ResolveServerAddress(Country.Germany)).Returns(Option.None<ServerConfig, ResolveServerAddressError>(ResolveServerAddressError.NoNetworkError));
        var choice = await ChooseGermany();

        choice.GoNextCommand.Execute(null);
        await WaitFor(() => _head.Dialogs.Invocations.Any(i => i.Method.Name == nameof(IDialogService.ShowToast)));

        _head.Dialogs.Verify(d => d.ShowToast(StringResources.CountryChangeResolveCommonError));
        Assert.AreEqual(Country.Poland, Settings.GetSettings((IAccountSettings settings) => settings.Country));
        _head.Countries.Verify(c => c.ChangeUiToCountry(It.IsAny<Country>()), Times.Never);
    }
}
