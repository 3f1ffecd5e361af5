using System.Reactive;
using System.Reactive.Linq;
using Microsoft.Maui.Controls;
using Optional;
using Prism;
using Prism.Ioc;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Main;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Mobile.UI;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;
using Ralmetra.ViewModels.OnBoarding;
using Ralmetra.Views;
using Realms;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The app as the Android head starts it: the real container, the App, the initial page.
/// </summary>
public class AppStartTests
{
    /// <summary>
    /// The database of every start in these tests (in memory): the factories that read settings
    /// keep the first one they are given.
    /// </summary>
    internal static readonly IRealmConfig Database = new FakeRealmConfig();

    private Ralmetra.App _app;

    /// <summary>
    /// What the Android head registers for the start: the platform's facts and where the database
    /// is. Its app initer opens the database and fills in the default settings.
    /// </summary>
    internal class AndroidHead : IPlatformInitializer, IAppIniter
    {
        public virtual void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var container = IoCContainer.Instance;
            container.RegisterConstant(Mock.Of<IPlatformInfo>(p => p.IsDroid));
            container.RegisterConstant(Database);
            container.RegisterConstant<IAppIniter>(this);
            container.RegisterConstant(Mock.Of<IUpdateInfoService>(u => u.ProvideUpdateInfo() == Enumerable.Empty<OnBoardingScreen>()));
            container.RegisterConstant(Mock.Of<IDialogService>());
            container.RegisterConstant(Mock.Of<IScreenInfo>(s => s.ScaledSize == new Microsoft.Maui.Graphics.Size(400, 800)));
            container.RegisterConstant(Mock.Of<IAppOrientationService>(o => o.OrientationStream == Observable.Never<ViewportOrientation>()));
        }

        public bool IsDbInitialized { get; private set; }

        public bool IsAppInitialized => IsDbInitialized;

        public IObservable<Unit> Init() => PreInit();

        public IObservable<Unit> PreInit() => Observable.Defer(() =>
        {
            ConfigIniter.InitConfig(IoCContainer.Instance.Resolve<IRealmFactory>(), IoCContainer.Instance.Resolve<IPlatformInfo>());
            IsDbInitialized = true;
            return Observable.Return(Unit.Default);
        });
    }

    [SetUp]
    public void SetUp()
    {
        UiThread.Install();
        ImmediateScheduleProvider.Instance.Init(true);
        AccountSettings.DefaultCountry = Ralmetra.Mobile.I18n.Country.Poland;
        ContainerIniter.Setup();
        ContainerIniter.RegisterCommonDependencies();
        var head = new AndroidHead();
        _app = new Ralmetra.App(head);
        Application.Current = _app;
    }

    [TearDown]
    public void TearDown()
    {
        Realm.DeleteRealm(Database.RealmConfiguration);
        Application.Current = null;
    }

    private Page Shown => _app.GetWindow(_app).Page is NavigationPage nav
        ? nav.Navigation.ModalStack.LastOrDefault() ?? nav.CurrentPage
        : null;

    [Test]
    public async Task EmptyDatabase_ShowsTheWelcomeScreen_AndAPageNamedInViewsGoesAndComesBack()
    {
        _app.NavigateToInitialPage();

        Assert.IsInstanceOf<WelcomeView>(Shown);
        Assert.IsTrue(((IWelcomeViewModel)Shown.BindingContext).ShowOnBoarding);
        var navigation = IoCContainer.Instance.Resolve<IAppNavigationService>();
        Assert.IsTrue((await navigation.NavigateTo(Ralmetra.Constants.Views.MainView)).HasValue);
        Assert.IsInstanceOf<MainView>(Shown);
        Assert.IsTrue((await navigation.GoBack()).HasValue);
        Assert.IsInstanceOf<WelcomeView>(Shown);
    }

    [Test]
    public void StoredUser_ShowsTheMainScreen()
    {
        new AndroidHead().Init().Wait();
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((IAppConfig config) =>
            config.SaveSignUpConfig("reader", "secret", 7, Domain.PLAY, Option.None<string>()));

        _app.NavigateToInitialPage();

        Assert.IsInstanceOf<MainView>(Shown);
        Assert.AreEqual(1, ((NavigationPage)_app.GetWindow(_app).Page).Navigation.NavigationStack.Count);
    }
}
