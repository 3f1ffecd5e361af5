using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using Mopups.Pages;
using Mopups.Services;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Ralmetra.Events;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;

namespace Ralmetra.Tests.Parts.App;

public class AppNavigationServiceTests
{
    private IContainer _container;
    private Ralmetra.App _app;
    private AppNavigationService _sut;

    private class CountingViewModel : ApplicationLifecycleAwareViewModel
    {
        public readonly List<string> Calls = new();

        public override void Initialize(INavigationParameters parameters) => Calls.Add("Initialize " + parameters.GetValue<string>("p"));

        public override void OnNavigatedTo(INavigationParameters parameters) => Calls.Add("To");

        public override void OnNavigatedFrom(INavigationParameters parameters) => Calls.Add("From");

        public override void Destroy() => Calls.Add("Destroy");

        public override void OnBecomeActive() => Calls.Add("Active");

        public override void OnBecomeInactive() => Calls.Add("Inactive");
    }

    private class Initializer : IPlatformInitializer
    {
        public int Calls;

        public void RegisterTypes(IContainerRegistry containerRegistry) => Calls++;
    }

    [SetUp]
    public void SetUp()
    {
        UiThread.Install();
        _container = new DryIocAdapter();
        IoCContainer.ConfigureContainer(_container);
        _container.RegisterConstant<IPopupNavigation>(new PopupNavigation());
        foreach (var name in new[] { "Root", "Second", "Other" })
        {
            _container.RegisterType<Page>(() => new ContentPage { Title = name, BindingContext = new CountingViewModel() }, name);
        }

        _container.RegisterType<Page>(() => new PopupPage { Title = "Popup", BindingContext = new CountingViewModel() }, "Popup");
        _app = new Ralmetra.App(new Initializer());
        _sut = new AppNavigationService(_container);
    }

    [TearDown]
    public void TearDown()
    {
        _sut.Dispose();
        Application.Current = null;
    }

    private Page Shown => _app.GetWindow(_app).Page is NavigationPage nav
        ? nav.Navigation.ModalStack.LastOrDefault() ?? nav.CurrentPage
        : null;

    private static List<string> Calls(Page page) => ((CountingViewModel)page.BindingContext).Calls;

    [Test]
    public void App_BuiltByThePlatformHead_RunsItsInitializerAndGivesItsNamedWindow()
    {
        var initializer = new Initializer();
        var app = new Ralmetra.App(initializer);

        var window = ((Microsoft.Maui.IApplication)app).CreateWindow(null);

        Assert.AreEqual(1, initializer.Calls);
        Assert.IsInstanceOf<RalmetraWindow>(window);
        Assert.AreEqual(Ralmetra.App.MainWindowName, window.Title);
        Assert.AreSame(app, IoCContainer.Instance.Resolve<IAppWindowManager>());
    }

    [Test]
    public void ContainerIniter_RegistersTheAppsOneNavigationServiceOverMopups()
    {
        ContainerIniter.Setup();
        ContainerIniter.RegisterCommonDependencies();

        Assert.IsInstanceOf<AppNavigationService>(IoCContainer.Instance.Resolve<IAppNavigationService>());
        Assert.AreSame(IoCContainer.Instance.Resolve<IAppNavigationService>(), IoCContainer.Instance.Resolve<IAppNavigationService>());
        Assert.AreSame(MopupService.Instance, IoCContainer.Instance.Resolve<IPopupNavigation>());
    }

    [Test]
    public async Task NavigateTo_ByName_ShowsThePageOverTheRootAndGoBackReturns()
    {
        await _sut.ResetNavigationStack("Root");
        var root = Shown;

        var result = await _sut.NavigateTo("Second", new NavigationParameters { { "p", "x" } });
        var second = Shown;

        Assert.IsTrue(result.HasValue);
        Assert.AreEqual("Second", second.Title);
        CollectionAssert.AreEqual(new[] { "Initialize x", "To" }, Calls(second));
        Assert.AreEqual("From", Calls(root).Last());

        Assert.IsTrue((await _sut.GoBack()).HasValue);

        Assert.AreSame(root, Shown);
        CollectionAssert.AreEqual(new[] { "Initialize x", "To", "From", "Destroy" }, Calls(second));
        Assert.AreEqual("To", Calls(root).Last());
    }

    [Test]
    public async Task NavigateTo_UnknownName_GivesTheErrorAndLeavesTheStack()
    {
        await _sut.ResetNavigationStack("Root");

        var result = await _sut.NavigateTo("Missing");

        Assert.IsFalse(result.HasValue);
        Assert.AreEqual("Root", Shown.Title);
    }

    [Test]
    public async Task GoBack_OnTheRoot_GivesTheError()
    {
        await _sut.ResetNavigationStack("Root");

        Assert.IsFalse((await _sut.GoBack()).HasValue);
        Assert.AreEqual("Root", Shown.Title);
    }

    [Test]
    public async Task ResetNavigationStack_ReplacesTheRootAndDestroysTheOldPages()
    {
        await _sut.ResetNavigationStack("Root");
        var root = Shown;
        await _sut.NavigateTo("Second");
        var second = Shown;

        await _sut.ResetNavigationStack("Other");

        Assert.AreEqual("Other", Shown.Title);
        Assert.AreEqual("Destroy", Calls(root).Last());
        Assert.AreEqual("Destroy", Calls(second).Last());
    }

    [Test]
    public async Task Popups_GoOnThePopupStackAndClosePopupRemovesItAndThoseAbove()
    {
        await _sut.ResetNavigationStack("Root");
        var popups = _container.Resolve<IPopupNavigation>();
        await _sut.NavigateTo("Popup");
        await _sut.NavigateTo("Popup");

        Assert.AreEqual(2, popups.PopupStack.Count);
        Assert.IsTrue(_sut.WillHandleBackNavigation());
        Assert.IsTrue(_sut.IsPopupOfTypeOnTop<PopupPage>());
        Assert.IsFalse((await _sut.ClosePopup("Second")).HasValue);

        var waiting = _sut.WaitToRemoveAllPopups().ToTask();
        Assert.IsTrue((await _sut.ClosePopup("Popup")).HasValue);
        Assert.AreEqual(1, popups.PopupStack.Count);
        Assert.IsTrue((await _sut.GoBack()).HasValue);

        Assert.IsTrue((await waiting).HasValue);
        Assert.IsFalse(_sut.WillHandleBackNavigation());
        Assert.AreEqual("Root", Shown.Title);
    }

    [Test]
    public async Task AppAndMainViewEvents_ReachTheScreenUnderThePopups()
    {
        await _sut.ResetNavigationStack("Root");
        await _sut.NavigateTo("Popup");
        var calls = Calls(((NavigationPage)_app.GetWindow(_app).Page).CurrentPage);
        calls.Clear();

        AppEvents.AppEntersBackground.Publish();
        UiEvents.MainViewStarted.Publish();

        CollectionAssert.AreEqual(new[] { "Inactive", "Active" }, calls);
    }
}
