/*
 * Tests that LoginViewModel's OperatorChooseCommand publishes
 * AppLoginEvents.OperatorChooseRequested on the global EventsHub. The user manager's streams are
 * stubbed before the view model is created: an empty login result stream and an in-progress flag
 * that emits false once. A temporary subscription records whether the event arrived.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events.SignIn;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.SignIn;
using Moq;
using Optional;
using System;
using System.Reactive.Linq;
using NUnit.Framework;
using Assert = Ralmetra.Tests.Core.TestUtils.NUnitAssertExtension;
using Ralmetra.Tests.Core.TestUtils;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Navigation;
using Ralmetra.Mobile.IoC;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Tests.SignIn;

[TestFixture]
public class LoginViewModelTests
{
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    private DryIocAdapter _container;

    private Mock<IAppNavigationService> _navigationService;
    private Mock<ILogService> _logService;
    private Mock<IUserManager> _userManager;
    private Mock<ISignInOptionsManager> _signInOptionsManager;

    [Test]
    public void OperatorChooseCommand_IsExecuted_PublishOperatorChooseRequestedEvent()
    {
        // Setup
        _userManager.SetupGet(x => x.LoginResultStream)
            .Returns(Observable.Empty<Option<SignInData, SingInError>>);
        _userManager.SetupGet(x => x.OperationInProgress)
            .Returns(Observable.Return(false));

        var sut = CreateSut();
        var wasPublished = false;

        // The subscription is made before Execute so that a synchronously published event is
        // caught. Take(1) stops it after the first event.
        var subscription = EventsHub.EventsStream<AppLoginEvents.OperatorChooseRequested>()
            .Take(1)
            .Subscribe(_ => wasPublished = true);

        // Act
        sut.OperatorChooseCommand.Execute(null);

        // Disposing before the assert keeps this handler from lingering on the shared EventsHub
        // for later tests.
        subscription.Dispose();

        // Assert
        Assert.IsTrue(wasPublished);
    }

    private LoginViewModel CreateSut()
    {
        // Arguments go in the constructor's order: log service, user manager, sign-in options
        // manager, navigation service.
        return new LoginViewModel(_logService.Object, _userManager.Object, _signInOptionsManager.Object, _navigationService.Object);
    }
}
