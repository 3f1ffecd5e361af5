/*
 * Checks that AppLoginViewModel forwards the main view's page up and page down key presses to the
 * login or register subview only when that subview is the current step, the view model has been
 * navigated to, and no dialog is showing. Setup builds fresh Moq mocks before every test and
 * registers them in a DryIoc adapter, which is passed to the view model and also installed as the
 * global container. Each test stubs the mocks' observable properties with empty streams and
 * listens on EventsHub for the subview event it expects. It then drives the view model through
 * Initialize, OnNavigatedTo, a published key event and OnNavigatedFrom, and the order of those
 * calls is what separates the active and inactive cases. Reactive scheduling goes through an
 * immediate provider because the assertions run right after publishing, with nothing to wait on.
 */
using System.Reactive;
using System.Reactive.Linq;
using Ralmetra.Browser;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Events.MainView;
using Ralmetra.Events.SignIn;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Navigation;
using Ralmetra.SignIn;
using Moq;
using NUnit.Framework;
using Optional;
using Prism.Navigation;

namespace Ralmetra.Tests.SignIn;

[TestFixture]
public class AppLoginViewModelTests
{
    /// <summary>
    /// Expected values of sut.CurrentIndex: a Login target starts at 0 and a Register target at 1.
    /// Publishing OperatorChooseRequested moves the view model to 2.
    /// </summary>
    private const Int32 LoginStep = 0;
    private const Int32 RegisterStep = 1;
    private const Int32 OperatorChooseStep = 2;
 
    /// <summary>
    /// The immediate provider is handed to ObservableExtensions.Init in Setup. Handlers must run
    /// before a test's assertions, because no test yields or waits after publishing.
    /// </summary>
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    
    /// <summary>
    /// Marked null! because NUnit runs Setup before every test, so these fields are always assigned
    /// by the time a test body reads them.
    /// </summary>
    private DryIocAdapter _container = null!;
    
    /// <summary>
    /// Each mock is rebuilt in Setup, so stubs such as IsShowingDialog from one test never carry
    /// into the next.
    /// </summary>
    private Mock<IAppNavigationService> _appNavigationService = null!;
    private Mock<ISettingsReader> _settingsReader = null!;
    private Mock<IUserManager> _userManager = null!;
    private Mock<IDialogService> _dialogService = null!;
    private Mock<IPlatformInfo> _platformInfo = null!;
    private Mock<ILoginViewModel> _loginViewModel = null!;
    private Mock<IRegisterViewModel> _registerViewModel = null!;
    private Mock<IOperatorChooseViewModel> _operatorChooseViewModel = null!;
    
    [SetUp]
    public void Setup()
    {
        // Runs first, so every observable the view model builds during the test sees the immediate
        // schedule provider.
        System.Reactive.Linq.ObservableExtensions.Init(_schedule, true);

        _appNavigationService = new Mock<IAppNavigationService>();
        _settingsReader = new Mock<ISettingsReader>();
        _userManager = new Mock<IUserManager>();
        _dialogService = new Mock<IDialogService>();
        _platformInfo = new Mock<IPlatformInfo>();
        _loginViewModel = new Mock<ILoginViewModel>();
        _registerViewModel = new Mock<IRegisterViewModel>();
        _operatorChooseViewModel = new Mock<IOperatorChooseViewModel>();
        // Every test runs with this flag stubbed to false, so its value is fixed across the whole
        // fixture.
        _platformInfo.SetupGet(x => x.IsSupportedEink).Returns(false);
        
        // A new adapter per test. The factory lambdas below read the mock fields when the
        // container resolves a service, so they hand out the mocks created in this run of Setup.
        _container = new DryIocAdapter();
        _container.RegisterType<IAppNavigationService>(() => _appNavigationService.Object);
        _container.RegisterType<ISettingsReader>(() => _settingsReader.Object);
        _container.RegisterType<IUserManager>(() => _userManager.Object);
        _container.RegisterType<IDialogService>(() => _dialogService.Object);
        _container.RegisterType<IPlatformInfo>(() => _platformInfo.Object);
        _container.RegisterType<ILoginViewModel>(() => _loginViewModel.Object);
        _container.RegisterType<IRegisterViewModel>(() => _registerViewModel.Object);
        _container.RegisterType<IOperatorChooseViewModel>(() => _operatorChooseViewModel.Object);
        // Installs the same adapter globally, so any resolution made through IoCContainer reaches
        // these mocks as well as the adapter passed to the constructor.
        IoCContainer.ConfigureContainer(_container);
    }

    [Test]
    public void WhenPageDownKeyPressedOnActiveLoginView_PublishesLoginViewPageDownKeyPressedEvent()
    {
        // Without these stubs, Moq's default for an interface-typed property is null, and the view
        // model would get null instead of a stream. Empty streams complete at once and emit
        // nothing, so no sign-in result or browser request interferes with the key handling under
        // test.
        InitUserManagerEmptyStreams();
        InitLoginViewModelEmptyStreams();
        InitRegisterViewModelEmptyStreams();
        // With no dialog showing, the key press is free to be forwarded. The dialog tests flip
        // this to true to check suppression.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
        
        Boolean wasEventPublished = false;
        // Take(1) ends the subscription after the first matching event, and the using declaration
        // disposes it when the test returns. Because EventsHub is reached statically, this stops
        // the listener from outliving the test.
        using var d = EventsHub.EventsStream<LoginViewEvents.PageDownKeyPressed>().Take(1).Subscribe(_ =>
        {
            wasEventPublished = true;
        });

        // The constructor gets the container directly, so it resolves the mocks registered in
        // Setup.
        var sut = new AppLoginViewModel(_container);
        // Requests the Login screen, which the test expects to leave CurrentIndex at LoginStep.
        var args = CreateInitNavigationParameters(AppLoginScreen.Login);
        sut.Initialize(args);
        // Navigation starts before the key event is published, which makes the login view active.
        sut.OnNavigatedTo(args);
        // Published while the view model is navigated to. With IsShowingDialog false, the test
        // expects this to come back out as LoginViewEvents.PageDownKeyPressed.
        MainViewEvents.PageDownKeyPressed.Publish();
        // Navigating away only after publishing keeps the event inside the active window. The
        // inactive tests reverse these two steps.
        sut.OnNavigatedFrom(new Mock<INavigationParameters>().Object);

        Assert.Multiple(() =>
        {
            // A key press only forwards the event and is expected to leave the current step
            // unchanged.
            Assert.AreEqual(LoginStep, sut.CurrentIndex);
            Assert.IsTrue(wasEventPublished);
        });
    }
    
    [Test]
    public void WhenPageUpKeyPressedOnActiveLoginViewAndIsShowingDialog_DoesNotPublishLoginViewPageUpKeyPressedEvent()
    {
        InitUserManagerEmptyStreams();
        InitLoginViewModelEmptyStreams();
        InitRegisterViewModelEmptyStreams();
        // A showing dialog must suppress forwarding even though the login view is active and
        // navigated to.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);
        
        Boolean wasEventPublished = false;
        using var d = EventsHub.EventsStream<LoginViewEvents.PageUpKeyPressed>().Take(1).Subscribe(_ =>
        {
            wasEventPublished = true;
        });

        var sut = new AppLoginViewModel(_container);
        var args = CreateInitNavigationParameters(AppLoginScreen.Login);
        sut.Initialize(args);
        sut.OnNavigatedTo(args);
        MainViewEvents.PageUpKeyPressed.Publish();
        sut.OnNavigatedFrom(new Mock<INavigationParameters>().Object);

        Assert.Multiple(() =>
        {
            Assert.AreEqual(LoginStep, sut.CurrentIndex);
            // The flag stays false only if nothing reached the LoginViewEvents.PageUpKeyPressed
            // stream during the test.
            Assert.IsFalse(wasEventPublished);
        });
    }
    
    [Test]
    public void WhenPageUpKeyPressedOnActiveLoginView_PublishesLoginViewPageUpKeyPressedEvent()
    {
        InitUserManagerEmptyStreams();
        InitLoginViewModelEmptyStreams();
        InitRegisterViewModelEmptyStreams();
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
        
        Boolean wasEventPublished = false;
        using var d = EventsHub.EventsStream<LoginViewEvents.PageUpKeyPressed>().Take(1).Subscribe(_ =>
        {
            wasEventPublished = true;
        });

        var sut = new AppLoginViewModel(_container);
        var args = CreateInitNavigationParameters(AppLoginScreen.Login);
        sut.Initialize(args);
        sut.OnNavigatedTo(args);
        MainViewEvents.PageUpKeyPressed.Publish();
        sut.OnNavigatedFrom(new Mock<INavigationParameters>().Object);

        Assert.Multiple(() =>
        {
            Assert.AreEqual(LoginStep, sut.CurrentIndex);
            Assert.IsTrue(wasEventPublished);
        });
    }
    
    [Test]
    public void WhenPageDownKeyPressedOnActiveLoginViewAndIsShowingDialog_DoesNotPublishLoginViewPageDownKeyPressedEvent()
    {
        InitUserManagerEmptyStreams();
        InitLoginViewModelEmptyStreams();
        InitRegisterViewModelEmptyStreams();
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);
        
        Boolean wasEventPublished = false;
        using var d = EventsHub.EventsStream<LoginViewEvents.PageDownKeyPressed>().Take(1).Subscribe(_ =>
        {
            wasEventPublished = true;
        });

        var sut = new AppLoginViewModel(_container);
        var args = CreateInitNavigationParameters(AppLoginScreen.Login);
        sut.Initialize(args);
        sut.OnNavigatedTo(args);
        MainViewEvents.PageDownKeyPressed.Publish();
        sut.OnNavigatedFrom(new Mock<INavigationParameters>().Object);

        Assert.Multiple(() =>
        {
            Assert.AreEqual(LoginStep, sut.CurrentIndex);
            Assert.IsFalse(wasEventPublished);
        });
    }
    
    [Test]
    public void WhenPageDownKeyPressedOnActiveRegisterView_PublishesRegisterViewPageDownKeyPressedEvent()
    {
        InitUserManagerEmptyStreams();
        InitLoginViewModelEmptyStreams();
        InitRegisterViewModelEmptyStreams();
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
        
        Boolean wasEventPublished = false;
        using var d = EventsHub.EventsStream<RegisterViewEvents.PageDownKeyPressed>().Take(1).Subscribe(_ =>
        {
            wasEventPublished = true;
        });

        var sut = new AppLoginViewModel(_container);
        // Requests the Register screen, so the expected index is RegisterStep, which is 1, and the
        // key press should reach the register subview's events instead of the login ones.
        var args = CreateInitNavigationParameters(AppLoginScreen.Register);
        sut.Initialize(args);
        sut.OnNavigatedTo(args);
        MainViewEvents.PageDownKeyPressed.Publish();
        sut.OnNavigatedFrom(new Mock<INavigationParameters>().Object);

        Assert.Multiple(() =>
        {
            Assert.AreEqual(RegisterStep, sut.CurrentIndex);
            // The main-view page down press is expected to come out as
            // RegisterViewEvents.PageDownKeyPressed, not the login variant.
            Assert.IsTrue(wasEventPublished);
        });
    }
    
    [Test]
    public void WhenPageUpKeyPressedOnActiveRegisterViewAndIsShowingDialog_DoesNotPublishRegisterViewPageUpKeyPressedEvent()
    {
        InitUserManagerEmptyStreams();
        InitLoginViewModelEmptyStreams();
        InitRegisterViewModelEmptyStreams();
        // Suppression is expected to hold for the register subview as well, not only for login.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);
        
        Boolean wasEventPublished = false;
        using var d = EventsHub.EventsStream<RegisterViewEvents.PageUpKeyPressed>().Take(1).Subscribe(_ =>
        {
            wasEventPublished = true;
        });

        var sut = new AppLoginViewModel(_container);
        var args = CreateInitNavigationParameters(AppLoginScreen.Register);
        sut.Initialize(args);
        sut.OnNavigatedTo(args);
        MainViewEvents.PageUpKeyPressed.Publish();
        sut.OnNavigatedFrom(new Mock<INavigationParameters>().Object);

        Assert.Multiple(() =>
        {
            Assert.AreEqual(RegisterStep, sut.CurrentIndex);
            Assert.IsFalse(wasEventPublished);
        });
    }
    
    [Test]
    public void WhenPageUpKeyPressedOnActiveRegisterView_PublishesRegisterViewPageUpKeyPressedEvent()
    {
        InitUserManagerEmptyStreams();
        InitLoginViewModelEmptyStreams();
        InitRegisterViewModelEmptyStreams();
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
        
        Boolean wasEventPublished = false;
        using var d = EventsHub.EventsStream<RegisterViewEvents.PageUpKeyPressed>().Take(1).Subscribe(_ =>
        {
            wasEventPublished = true;
        });

        var sut = new AppLoginViewModel(_container);
        var args = CreateInitNavigationParameters(AppLoginScreen.Register);
        sut.Initialize(args);
        sut.OnNavigatedTo(args);
        MainViewEvents.PageUpKeyPressed.Publish();
        sut.OnNavigatedFrom(new Mock<INavigationParameters>().Object);

        Assert.Multiple(() =>
        {
            // Forwarding the page up press to the register subview is expected to leave the step
            // at 1.
            Assert.AreEqual(RegisterStep, sut.CurrentIndex);
            Assert.IsTrue(wasEventPublished);
        });
    }
    
    [Test]
    public void WhenPageUpKeyPressedOnActiveRegisterViewAndIsShowingDialog_DoesNotPublishesRegisterViewPageUpKeyPressedEvent()
    {
        InitUserManagerEmptyStreams();
        InitLoginViewModelEmptyStreams();
        InitRegisterViewModelEmptyStreams();
        // This arrangement and assertion match the register page up dialog case above.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);
        
        Boolean wasEventPublished = false;
        using var d = EventsHub.EventsStream<RegisterViewEvents.PageUpKeyPressed>().Take(1).Subscribe(_ =>
        {
            wasEventPublished = true;
        });

        var sut = new AppLoginViewModel(_container);
        var args = CreateInitNavigationParameters(AppLoginScreen.Register);
        sut.Initialize(args);
        sut.OnNavigatedTo(args);
        MainViewEvents.PageUpKeyPressed.Publish();
        sut.OnNavigatedFrom(new Mock<INavigationParameters>().Object);

        Assert.Multiple(() =>
        {
            Assert.AreEqual(RegisterStep, sut.CurrentIndex);
            Assert.IsFalse(wasEventPublished);
        });
    }
    
    [Test]
    public void WhenPageDownKeyPressedOnInactiveLoginView_DoesNotPublishLoginViewPageDownKeyPressedEvent()
    {
        InitUserManagerEmptyStreams();
        InitLoginViewModelEmptyStreams();
        InitRegisterViewModelEmptyStreams();
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
        
        Boolean wasEventPublished = false;
        using var d = EventsHub.EventsStream<LoginViewEvents.PageDownKeyPressed>().Take(1).Subscribe(_ =>
        {
            wasEventPublished = true;
        });

        var sut = new AppLoginViewModel(_container);
        var args = CreateInitNavigationParameters(AppLoginScreen.Login);
        sut.Initialize(args);
        sut.OnNavigatedTo(args);
        // OnNavigatedFrom runs before the key is published here, so the view model is no longer
        // active when the event arrives and must not forward it.
        sut.OnNavigatedFrom(new Mock<INavigationParameters>().Object);
        MainViewEvents.PageDownKeyPressed.Publish();

        Assert.Multiple(() =>
        {
            // Navigating away is expected to leave CurrentIndex at the step chosen by Initialize,
            // which is 0 for Login.
            Assert.AreEqual(LoginStep, sut.CurrentIndex);
            Assert.IsFalse(wasEventPublished);
        });
    }
    
    [Test]
    public void WhenPageUpKeyPressedOnInactiveLoginView_DoesNotPublishLoginViewPageUpKeyPressedEvent()
    {
        InitUserManagerEmptyStreams();
        InitLoginViewModelEmptyStreams();
        InitRegisterViewModelEmptyStreams();
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
        
        Boolean wasEventPublished = false;
        using var d = EventsHub.EventsStream<LoginViewEvents.PageUpKeyPressed>().Take(1).Subscribe(_ =>
        {
            wasEventPublished = true;
        });

        var sut = new AppLoginViewModel(_container);
        var args = CreateInitNavigationParameters(AppLoginScreen.Login);
        sut.Initialize(args);
        sut.OnNavigatedTo(args);
        // Same reversed order for page up: the press after OnNavigatedFrom must reach no login
        // subscriber.
        sut.OnNavigatedFrom(new Mock<INavigationParameters>().Object);
        MainViewEvents.PageUpKeyPressed.Publish();

        Assert.Multiple(() =>
        {
            Assert.AreEqual(LoginStep, sut.CurrentIndex);
            Assert.IsFalse(wasEventPublished);
        });
    }
    
    [Test]
    public void WhenPageDownKeyPressedOnInactiveRegisterView_DoesNotPublishRegisterViewPageDownKeyPressedEvent()
    {
        InitUserManagerEmptyStreams();
        InitLoginViewModelEmptyStreams();
        InitRegisterViewModelEmptyStreams();
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
        
        Boolean wasEventPublished = false;
        using var d = EventsHub.EventsStream<RegisterViewEvents.PageDownKeyPressed>().Take(1).Subscribe(_ =>
        {
            wasEventPublished = true;
        });

        var sut = new AppLoginViewModel(_container);
        var args = CreateInitNavigationParameters(AppLoginScreen.Register);
        sut.Initialize(args);
        sut.OnNavigatedTo(args);
        // Register variant of the inactive case. The screen set by Initialize still shows as step
        // 1 after navigating away, but no forwarding happens.
        sut.OnNavigatedFrom(new Mock<INavigationParameters>().Object);
        MainViewEvents.PageDownKeyPressed.Publish();

        Assert.Multiple(() =>
        {
            // Only the index is checked after navigating away, and it is expected to still read
            // RegisterStep.
            Assert.AreEqual(RegisterStep, sut.CurrentIndex);
            Assert.IsFalse(wasEventPublished);
        });
    }
    
    [Test]
    public void WhenPageUpKeyPressedOnInactiveRegisterView_DoesNotPublishRegisterViewPageUpKeyPressedEvent()
    {
        InitUserManagerEmptyStreams();
        InitLoginViewModelEmptyStreams();
        InitRegisterViewModelEmptyStreams();
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
        
        Boolean wasEventPublished = false;
        using var d = EventsHub.EventsStream<RegisterViewEvents.PageUpKeyPressed>().Take(1).Subscribe(_ =>
        {
            wasEventPublished = true;
        });

        var sut = new AppLoginViewModel(_container);
        var args = CreateInitNavigationParameters(AppLoginScreen.Register);
        sut.Initialize(args);
        sut.OnNavigatedTo(args);
        // OnNavigatedFrom comes first again, so the page up press published next arrives after the
        // view model has stopped being active.
        sut.OnNavigatedFrom(new Mock<INavigationParameters>().Object);
        MainViewEvents.PageUpKeyPressed.Publish();

        Assert.Multiple(() =>
        {
            Assert.AreEqual(RegisterStep, sut.CurrentIndex);
            Assert.IsFalse(wasEventPublished);
        });
    }
    
    [Test]
    public void WhenPageDownKeyPressedOnActiveOperatorChooseView_DoesNotPublishSubviewsPageDownKeyPressedEvents()
    {
        InitUserManagerEmptyStreams();
        InitLoginViewModelEmptyStreams();
        InitRegisterViewModelEmptyStreams();
        // The operator choose mock gets no stubs, so the test relies on nothing from it while the
        // view model is on that step.
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
        
        // Two listeners are set up, so forwarding to either subview is caught, whichever one the
        // view model might target.
        Boolean wasLoginPageDownKeyPressedEventPublished = false;
        using var loginViewPageDownKeyPressedEventSubscription = EventsHub.EventsStream<LoginViewEvents.PageDownKeyPressed>().Take(1).Subscribe(_ =>
        {
            wasLoginPageDownKeyPressedEventPublished = true;
        });
        Boolean wasRegisterPageDownKeyPressedEventPublished = false;
        using var registerViewPageDownKeyPressedEventSubscription = EventsHub.EventsStream<RegisterViewEvents.PageDownKeyPressed>().Take(1).Subscribe(_ =>
        {
            wasRegisterPageDownKeyPressedEventPublished = true;
        });

        var sut = new AppLoginViewModel(_container);
        var args = CreateInitNavigationParameters(AppLoginScreen.Login);
        sut.Initialize(args);
        sut.OnNavigatedTo(args);
        // Published after navigation so the view model is active and moves to OperatorChooseStep,
        // which is 2. The key press that follows should then reach neither subview.
        AppLoginEvents.OperatorChooseRequested.Publish();
        MainViewEvents.PageDownKeyPressed.Publish();
        sut.OnNavigatedFrom(new Mock<INavigationParameters>().Object);

        Assert.Multiple(() =>
        {
            // Confirms the step change happened. Otherwise both false flags could just mean the
            // key press went unhandled on the login step.
            Assert.AreEqual(OperatorChooseStep, sut.CurrentIndex);
            Assert.IsFalse(wasLoginPageDownKeyPressedEventPublished);
            Assert.IsFalse(wasRegisterPageDownKeyPressedEventPublished);
        });
    }
    
    [Test]
    public void WhenPageUpKeyPressedOnActiveOperatorChooseView_DoesNotPublishSubviewsPageUpKeyPressedEvents()
    {
        InitUserManagerEmptyStreams();
        InitLoginViewModelEmptyStreams();
        InitRegisterViewModelEmptyStreams();
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
        
        Boolean wasLoginPageUpKeyPressedEventPublished = false;
        using var loginViewPageUpKeyPressedEventSubscription = EventsHub.EventsStream<LoginViewEvents.PageUpKeyPressed>().Take(1).Subscribe(_ =>
        {
            wasLoginPageUpKeyPressedEventPublished = true;
        });
        Boolean wasRegisterPageUpKeyPressedEventPublished = false;
        using var registerViewPageUpKeyPressedEventSubscription = EventsHub.EventsStream<RegisterViewEvents.PageUpKeyPressed>().Take(1).Subscribe(_ =>
        {
            wasRegisterPageUpKeyPressedEventPublished = true;
        });

        var sut = new AppLoginViewModel(_container);
        var args = CreateInitNavigationParameters(AppLoginScreen.Login);
        sut.Initialize(args);
        sut.OnNavigatedTo(args);
        // Same sequence as the page down case: switch to the operator choose step while active,
        // then press page up.
        AppLoginEvents.OperatorChooseRequested.Publish();
        MainViewEvents.PageUpKeyPressed.Publish();
        sut.OnNavigatedFrom(new Mock<INavigationParameters>().Object);

        Assert.Multiple(() =>
        {
            Assert.AreEqual(OperatorChooseStep, sut.CurrentIndex);
            Assert.IsFalse(wasLoginPageUpKeyPressedEventPublished);
            Assert.IsFalse(wasRegisterPageUpKeyPressedEventPublished);
        });
    }

    /// <summary>
    /// Both result streams use the Optional either type, holding SignInData on success or
    /// SingInError on failure. Being empty, they emit neither, so no sign-in outcome changes the
    /// step during a test.
    /// </summary>
    private void InitUserManagerEmptyStreams()
    {
        _userManager.SetupGet(x => x.LoginResultStream).Returns(Observable.Empty<Option<SignInData, SingInError>>());
        _userManager.SetupGet(x => x.RegisterResultStream).Returns(Observable.Empty<Option<SignInData, SingInError>>());
    }
    
    private void InitLoginViewModelEmptyStreams()
    {
        // Covers both streams the tests expect the view model to read from the login subview: the
        // sign-up request and the browser action request.
        _loginViewModel.SetupGet(x => x.NavigateToSignUpRequestStream).Returns(Observable.Empty<Unit>());
        _loginViewModel.SetupGet(x => x.BrowserActionRequestStream).Returns(Observable.Empty<BrowserAction>());
    }
    
    private void InitRegisterViewModelEmptyStreams()
    {
        // Only the browser action stream is stubbed for the register subview, since it is the one
        // register stream these tests need.
        _registerViewModel.SetupGet(x => x.BrowserActionRequestStream).Returns(Observable.Empty<BrowserAction>());
    }

    /// <summary>
    /// Builds the parameters used for both Initialize and OnNavigatedTo. The key is "TargetScreen"
    /// and the value is the enum name as a string, so AppLoginScreen.Register becomes "Register"
    /// and is expected to start the view model at RegisterStep.
    /// </summary>
    private static NavigationParameters CreateInitNavigationParameters(AppLoginScreen requestedScreen) =>
        new()
        {
            {
                "TargetScreen",
                requestedScreen.ToString()
            }
        };
}
