using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Mopups.Services;
using Optional;
using Prism.Ioc;
using Ralmetra.ChooseCountry;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.ChooseCountry;
using Ralmetra.Main;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Navigation;
using Ralmetra.SignIn;
using Ralmetra.ViewModels;
using Ralmetra.Views;
using StubServer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// Sign-in from the login page of the app as the app start test starts it, against the book
/// service stand-in (account jan / secret); the country choice of a first start.
/// </summary>
public class SignInTests
{
    private string _folder;
    private BookServer _server;
    private Head _head;
    private Ralmetra.App _app;

    /// <summary>
    /// The Android head of the app start, with what Android registers besides (the log, the core
    /// connection: here plain HTTP to the stand-in, where Android's is SSL on port 443) and what no
    /// part of the app registers yet: the pre-activation cleanup (Ralmetra.Mobile.Domain's module waits), the referral
    /// URL manager (no implementation).
    /// </summary>
    private class Head : AppStartTests.AndroidHead
    {
        private readonly int _port;

        public Head(int port) => _port = port;

        public Mock<IDialogService> Dialogs { get; } = new();

        public override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            base.RegisterTypes(containerRegistry);
            var container = IoCContainer.Instance;
            container.RegisterConstant(Mock.Of<ILogService>());
            container.RegisterConstant(Dialogs.Object);
            container.RegisterConstant(Mock.Of<IPreactivationCleanupWorkflow>());
            container.RegisterConstant(Mock.Of<IReferralUrlManager>());
            container.RegisterConstant(Mock.Of<INativeErrorTranslator>(t => t.Translate(It.IsAny<Exception>()) == Option.None<string>()));
            container.RegisterType(() =>
                new Mock<CoreWrapper>("127.0.0.1", _port, "/svc/sync/core.aspx") { CallBase = true }.As<IExtendedCoreConnection>().Object);
        }
    }

    [SetUp]
    public void SetUp()
    {
        _folder = Directory.CreateTempSubdirectory("sign-in").FullName;
        _server = new BookServer(LocalHttpServer.FreePort(), _folder, "jan", "secret");
        _head = new Head(_server.Port);
        _app = AppStartTests.Start(_server, _head);
    }

    [TearDown]
    public void TearDown() => AppStartTests.Stop(_server, _folder);

    private Page Shown => _app.GetWindow(_app).Page is NavigationPage nav
        ? nav.Navigation.ModalStack.LastOrDefault() ?? nav.CurrentPage
        : null;

    private static ISettingsReader Settings => IoCContainer.Instance.Resolve<ISettingsReader>();

    private static bool IsUserStored => Settings.GetSettings(config => config.IsUserLoggedIn);

    private static async Task WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 1200 && !condition(); i++)
        {
            await Task.Delay(50);
        }
    }

    /// <summary>
    /// The welcome screen leads a new user to the sign-in screen; its login form.
    /// </summary>
    private async Task<ILoginViewModel> OpenLoginPage()
    {
        _app.NavigateToInitialPage();
        ((IWelcomeViewModel)Shown.BindingContext).GoNextCommand.Execute(null);
        await WaitFor(() => Shown is AppLoginView);
        Assert.IsInstanceOf<AppLoginView>(Shown);
        return ((IAppLoginViewModel)Shown.BindingContext).LoginViewModel;
    }

    /// <summary>The stand-in's account signed in on the login page; it reaches the main screen.</summary>
    private async Task SignInOnTheLoginPage()
    {
        var login = await OpenLoginPage();
        login.Login = "jan";
        login.Password = "secret";
        login.SignInCommand.Execute(null);
        await ReachTheMainScreen();
    }

    /// <summary>The main screen shows; its lists are stored before the test ends (stored later, they would reach the next test's database).</summary>
    private async Task ReachTheMainScreen()
    {
        await WaitFor(() => Shown is MainView);
        Assert.IsInstanceOf<MainView>(Shown);
        await IoCContainer.Instance.Resolve<Ralmetra.Dashboard.IPersonalizedListsService>().Refresh();
    }

    /// <summary>The stand-in's account is the app's own kind: its delete account asks for the password.</summary>
    [Test]
    public async Task LoginWithTheAccount_ReachesTheMainScreen_AndStoresTheUser_WhoMayDeleteTheAccount()
    {
        await SignInOnTheLoginPage();

        Assert.IsTrue(IsUserStored);
        Assert.AreEqual("jan", Settings.GetSettings(config => config.UserName.ValueOr(string.Empty)));
        Assert.IsTrue(IoCContainer.Instance.Resolve<Ralmetra.MainMenu.LegalInfo.IDeleteAccountViewModel>().CanDeleteAccount);
    }

    [Test]
    public async Task WrongPassword_ShowsTheInvalidLoginText_AndStaysOnTheLoginPage()
    {
        var login = await OpenLoginPage();

        login.Login = "jan";
        login.Password = "wrong";
        login.SignInCommand.Execute(null);
        await WaitFor(() => login.HasPasswordError);

        Assert.AreEqual(StringResources.LoginInvalidErrorOrPassword, login.PasswordErrorText);
        Assert.IsInstanceOf<AppLoginView>(Shown);
        Assert.IsFalse(IsUserStored);
    }

    /// <summary>The registration form: a login the service has is refused, as taken; a new one is registered, the app goes on as after a login, and the account logs in.</summary>
    [Test]
    public async Task Registration_OfATakenLoginIsRefused_AndOfANewOneReachesTheMainScreen_AndTheAccountLogsIn()
    {
        await OpenLoginPage();
        var register = ((IAppLoginViewModel)Shown.BindingContext).RegisterViewModel;

        register.UserName = "jan";
        register.EmailAddress = "ewa@example.com";
        register.Password = "tajne1";
        register.SignUpCommand.Execute(null);
        await WaitFor(() => register.PasswordHasError);
        Assert.AreEqual(StringResources.protocol_this_login_is_already_used_by_someone_else, register.PasswordErrorText);
        Assert.IsFalse(IsUserStored);

        register.UserName = "ewa";
        register.SignUpCommand.Execute(null);
        await ReachTheMainScreen();

        Assert.AreEqual("ewa", Settings.GetSettings(config => config.UserName.ValueOr(string.Empty)));
        var core = new CoreWrapper("127.0.0.1", _server.Port, "/svc/sync/core.aspx");
        var login = core.Login(Encoding.UTF8.GetBytes("ewa"), Encoding.UTF8.GetBytes("tajne1"), Settings.GetSettings(config => config.DeviceIdOrDefault), "1", 0, 0);
        Assert.AreEqual("ewa", login.RalmetraUserName);
    }

    [Test]
    public async Task EmptyEmail_IsRefusedWithItsWarning_AndNothingIsSent()
    {
        var login = await OpenLoginPage();

        login.Login = "";
        login.Password = "secret";
        login.SignInCommand.Execute(null);

        Assert.AreEqual(StringResources.LoginEmptyWarning, login.LoginErrorText);
        Assert.IsFalse(login.HasPasswordError);
        // A sign-in sent to the user manager would be in progress until the service answers.
        Assert.IsFalse(login.InProgress);
        Assert.IsFalse(IsUserStored);
    }

    /// <summary>
    /// The login form's external sign-in buttons show while the view model allows them; a tap
    /// opens the operator's login page for that option.
    /// </summary>
    [Test]
    public async Task ExternalSignInOptions_ShowWhenAllowed_AndATapOpensTheOperatorLogin()
    {
        var login = await OpenLoginPage();
        var view = Shown.GetVisualTreeDescendants().OfType<LoginView>().Single();
        var options = view.GetVisualTreeDescendants().OfType<Button>().Where(b => b.CommandParameter is SignInOptionModel).ToList();
        Assert.AreEqual(login.SignInOptions.Count, options.Count);
        Assert.IsFalse(((VisualElement)options[0].Parent).IsVisible);

        login.SetCanSignInWithExternalAccount(true);
        Assert.IsTrue(((VisualElement)options[0].Parent).IsVisible);
        options[0].Command.Execute(options[0].CommandParameter);
        await WaitFor(() => Shown is OperatorLoginView);

        Assert.IsInstanceOf<OperatorLoginView>(Shown);
    }

    /// <summary>The sign-in screen's operator choice opens the operator's page; its view model.</summary>
    private async Task<IOperatorLoginViewModel> OpenOperatorLogin(SignInOptionModel option)
    {
        await OpenLoginPage();
        ((IAppLoginViewModel)Shown.BindingContext).OperatorChooseViewModel.SignInCommand.Execute(option);
        await WaitFor(() => Shown is OperatorLoginView);
        return (IOperatorLoginViewModel)Shown.BindingContext;
    }

    /// <summary>
    /// talvozo's page posts the message of the stand-in's operator form, signed in as jan: the sign-in ends on the main
    /// screen, as Play's does (AndroidHostTests), though the sign-in is of talvozo's domain, not the app's own.
    /// </summary>
    [Test]
    public async Task OperatorPage_TalvozoFormsTokenMessage_EndsOnTheMainScreen()
    {
        var page = await OpenOperatorLogin(SignInOptionModel.TalvoZo);
        using var http = new HttpClient();
        var answer = await http.PostAsync($"http://{_server.Address}/talvozo/login/",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["login"] = "jan", ["password"] = "secret" }));
        var html = await answer.Content.ReadAsStringAsync();

        page.JavaScriptMessageReceivedCommand.Execute(WebUtility.HtmlDecode(html.Split("<pre id=\"message\">")[1].Split("</pre>")[0]));
        await ReachTheMainScreen();

        Assert.AreEqual("jan", Settings.GetSettings(config => config.UserName.ValueOr(string.Empty)));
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
        var choice = await ChooseGermany();

        choice.GoNextCommand.Execute(null);
        await WaitFor(() => Shown is WelcomeView);

        Assert.IsInstanceOf<WelcomeView>(Shown);
        Assert.IsEmpty(MopupService.Instance.PopupStack);
        Assert.AreEqual(Country.Germany, Settings.GetSettings((IAccountSettings settings) => settings.Country));
        Assert.AreEqual(_server.Address, Settings.GetSettings((IAppConfig config) => config.BaseAddress));
        Assert.AreEqual("de", CultureInfo.DefaultThreadCurrentUICulture?.TwoLetterISOLanguageName);
    }

    /// <summary>The resolver answers the account's country, Poland: the sign-in restarts the UI before it ends, and still ends on the main screen.</summary>
    [Test]
    public async Task LoginWithGermanyChosen_EndsOnTheMainScreenInTheResolversCountry()
    {
        (await ChooseGermany()).GoNextCommand.Execute(null);
        await WaitFor(() => Shown is WelcomeView);
        await SignInOnTheLoginPage();

        Assert.AreEqual(Country.Poland, Settings.GetSettings((IAccountSettings settings) => settings.Country));
        Assert.AreEqual("pl", CultureInfo.DefaultThreadCurrentUICulture?.TwoLetterISOLanguageName);
    }

    /// <summary>As DroidCountryService on a phone whose language names no country.</summary>
    private sealed class NoCountryLanguage : CountryService
    {
        protected override string IsoLanguageCode => "en";
    }

    [Test]
    public async Task FirstStartInALanguageOfNoCountry_TheChosenCountryOpensTheDatabase_AndOkLeadsToTheWelcomeScreen()
    {
        IoCContainer.Instance.RegisterConstant<ICountryService>(new NoCountryLanguage());
        var initer = IoCContainer.Instance.Resolve<Mobile.Platform.IAppIniter>();
        var choice = await ChooseGermany();
        Assert.IsFalse(initer.IsDbInitialized);

        choice.GoNextCommand.Execute(null);
        await WaitFor(() => Shown is WelcomeView);

        Assert.IsInstanceOf<WelcomeView>(Shown);
        Assert.IsTrue(initer.IsDbInitialized);
        Assert.AreEqual(Country.Germany, Settings.GetSettings((IAccountSettings settings) => settings.Country));
    }

    [Test]
    public async Task CountryWhoseServerIsNotResolved_IsNotKept_AndTheUserIsTold()
    {
        var countries = new Mock<ICountryService>();
        countries.Setup(c => c.ResolveServerAddress(Country.Germany)).Returns(Option.None<ServerConfig, ResolveServerAddressError>(ResolveServerAddressError.NoNetworkError));
        IoCContainer.Instance.RegisterConstant(countries.Object);
        var choice = await ChooseGermany();

        choice.GoNextCommand.Execute(null);
        await WaitFor(() => _head.Dialogs.Invocations.Any(i => i.Method.Name == nameof(IDialogService.ShowToast)));

        _head.Dialogs.Verify(d => d.ShowToast(StringResources.CountryChangeResolveCommonError));
        Assert.AreEqual(Country.Poland, Settings.GetSettings((IAccountSettings settings) => settings.Country));
        countries.Verify(c => c.ChangeUiToCountry(Country.Germany), Times.Never);
    }
}
