/*
 * Tests the confirm-password dialog model against mocked connectivity, catalogue connection, user
 * manager and popup navigation, building each instance with CreateSut from two password strings.
 * The left command only has to publish LeftButtonAction on ResultStream. The right command is
 * checked in three situations. An empty second string gives a password error, and an offline
 * device gives one even when both strings match. With a connection, a None result from
 * TryToDeleteAccount and a successful logout, it logs out, calls PopAllAsync with false, and
 * publishes RightButtonAction plus LegalInfoClosed and RestartUiRequest.
 */
using Ralmetra.Api.Auth.Interfaces;
using Ralmetra.Api.Auth.Model;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs.Password;
using Ralmetra.Dialogs.Results;
using static Ralmetra.Events.UiEvents;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using static Ralmetra.Mobile.Common.Events.DomainEvents;
using static Ralmetra.Mobile.Common.Requests.AppRequests;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Errors;
using Moq;
using Mopups.Interfaces;
using NUnit.Framework;
using Optional;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Ralmetra.Tests.Dialogs.Password;

[TestFixture]
public partial class ConfirmPasswordDialogModelTests
{
    /// <summary>
    /// Mocks handed to the dialog model through CreateSut; each test that reaches the delete path
    /// sets up IsConnected, TryToDeleteAccount, Logout and PopAllAsync on them before building the
    /// model.
    /// </summary>
    private Mock<IConnectivity> _connectivity;
    private Mock<IConnectionFactory> _connectionFactory;
    private Mock<IExtendedCatalogueConnection> _catalogueConnection;
    private Mock<IUserManager> _userManager;
    private Mock<ISettingsReader> _settingsReader;
    private Mock<IAppConfig> _appConfig;
    private Mock<IPlatformInfo> _platformInfo;
    private Mock<IResolverApi> _resolver;
    private Mock<IPopupNavigation> _popupNavigation;

    [Test]
    public void LeftActionCommand_LeftResultIsPublishedOnResultStream_Executed()
    {
        var sut = CreateSut("123456", "123456");
        var wasPublished = false;
        // The subscription is made before Execute so the flag can catch the value when it is
        // published; Take(1) ends it after the first matching result.
        sut.ResultStream
           .Where(x => x == PasswordActionResult.LeftButtonAction)
           .Take(1)
           .Subscribe(_ => { wasPublished = true; });

        sut.LeftActionCommand.Execute(null);

        Assert.IsTrue(wasPublished);
    }

    [Test]
    public void Construct_Password_ValidationIsTurnedOff()
    {
        // With an empty second string no error is shown right after construction; the next test
        // shows the same input does produce an error once RightActionCommand runs.
        var sut = CreateSut("123456", string.Empty);
        var hasError = sut.HasPasswordError;

        Assert.IsFalse(hasError);
    }

    [Test]
    public void RightActionCommand_ValidatesPassword_Executed()
    {
        var vm = CreateSut("123456", string.Empty);

        vm.RightActionCommand.Execute(null);

        Assert.IsTrue(vm.HasPasswordError);
    }

    [Test]
    public void RightActionCommand_PasswordErrorIsSet_NoNetwork()
    {
        // Both strings match here, so the error can only come from IsConnected returning false.
        _connectivity.SetupGet(x => x.IsConnected)
                     .Returns(false);
        
        var vm = CreateSut("123456", "123456");

        vm.RightActionCommand.Execute(null);

        Assert.IsTrue(vm.HasPasswordError);
    }

    [Test]
    public void RightActionCommand_UserIsLoggedOut_DeleteAccountSucceed()
    {
        _connectivity.SetupGet(x => x.IsConnected)
                     .Returns(true);
        // A None from TryToDeleteAccount is the outcome these tests pair with a successful delete;
        // Logout returns a single Some(Unit) value, so the logout step completes at once.
        _catalogueConnection.Setup(x => x.TryToDeleteAccount())
                            .Returns(Option.None<string>());
        _userManager.Setup(x => x.Logout())
                    .Returns(Observable.Return(Option.Some<Unit, LogoutError>(Unit.Default)));
        _popupNavigation.Setup(x => x.PopAllAsync(It.IsAny<bool>()))
                        .Returns(Task.CompletedTask);

        var sut = CreateSut("123456", "123456");

        sut.RightActionCommand.Execute(null);

        // Verify without a Times argument only requires Logout to have been called at least once.
        _userManager.Verify(x => x.Logout());
    }

    [Test]
    public void RightActionCommand_EventsArePublished_DeleteActionSucceed()
    {
        _connectivity.SetupGet(x => x.IsConnected).Returns(true);
        _catalogueConnection.Setup(x => x.TryToDeleteAccount()).Returns(Option.None<string>());
        _userManager.Setup(x => x.Logout()).Returns(Observable.Return(Option.Some<Unit, LogoutError>(Unit.Default)));
        _popupNavigation.Setup(x => x.PopAllAsync(It.IsAny<bool>())).Returns(Task.CompletedTask);

        var sut = CreateSut("123456", "123456");

        var wasResultPublished = false;
        sut.ResultStream
           .Where(res => res == PasswordActionResult.RightButtonAction)
           .Take(1)
           .Subscribe(_ => { wasResultPublished = true; });

        var legalInfoClosedEventWasPublished = false;
        // EventsHub is reached statically, so both subscriptions go into one CompositeDisposable
        // and are dropped after Execute, so they do not outlive this test.
        var disposables = new CompositeDisposable();
        EventsHub.EventsStream<LegalInfoClosed>()
            .Take(1)
            .Subscribe(_ => { legalInfoClosedEventWasPublished = true; })
            .DisposeWith(disposables);

        var restartUiRequestEventWasPublished = false;
        EventsHub.EventsStream<RestartUiRequest>()
            .Take(1)
            .Subscribe(_ => { restartUiRequestEventWasPublished = true; })
            .DisposeWith(disposables);

        sut.RightActionCommand.Execute(null);

        // Disposing before the asserts is fine because the flags are set during Execute itself;
        // every mock here returns an already-completed Task or a single-value observable.
        disposables.Dispose();

        Assert.IsTrue(restartUiRequestEventWasPublished);
        Assert.IsTrue(legalInfoClosedEventWasPublished);
        Assert.IsTrue(wasResultPublished);
    }

    [Test]
    public void RightActionCommand_PopupsAreClosed_DeleteActionSucceed()
    {
        _connectivity.SetupGet(x => x.IsConnected)
                     .Returns(true);
        _catalogueConnection.Setup(x => x.TryToDeleteAccount())
                            .Returns(Option.None<string>());
        _userManager.Setup(x => x.Logout())
                    .Returns(Observable.Return(Option.Some<Unit,LogoutError>(Unit.Default)));
        _popupNavigation.Setup(x => x.PopAllAsync(It.IsAny<bool>()))
                        .Returns(Task.CompletedTask);

        var sut = CreateSut("123456", "123456");

        sut.RightActionCommand.Execute(null);

        // PopAllAsync must have been called with false specifically; a call made only with true
        // would fail this check.
        _popupNavigation.Verify(x => x.PopAllAsync(false));
    }

    /// <summary>
    /// Applies a selector to the mocked IAppConfig instance, returning whatever that mock's setup
    /// yields for the chosen member.
    /// </summary>
    private Option<string> GetAppConfigValue(Func<IAppConfig, Option<string>> selector)
    {
        return selector(_appConfig.Object);
    }

    /// <summary>
    /// Same as GetAppConfigValue, but for a member that yields a Domain.
    /// </summary>
    private Domain GetAppConfigDomain(Func<IAppConfig, Domain> selector)
    {
        return selector(_appConfig.Object);
    }
}
