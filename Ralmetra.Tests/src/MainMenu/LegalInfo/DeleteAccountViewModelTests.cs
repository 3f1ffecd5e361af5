/*
 * Tests DeleteAccountViewModel: CanDeleteAccount is driven by the IsSignedInWithRalmetra flag,
 * CancelCommand publishes on NavigateBackStream, and DeleteAccountCommand opens the
 * confirm-password dialog. Settings are read through a mocked ISettingsReader that applies any
 * selector to a mocked IAppConfig, so each test sets the flag on that mock before building the
 * view model.
 */
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.MainMenu.LegalInfo;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Navigation;
using Moq;
using NUnit.Framework;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace Ralmetra.Tests.MainMenu.LegalInfo;

[TestFixture]
public class DeleteAccountViewModelTests
{
    Mock<IRalmetraDialogService> _ralmetraDialogService;
    Mock<ISettingsReader> _settingsReader;
    Mock<IAppConfig> _appConfig;
    Mock<IAppNavigationService> _navigationService;

    [SetUp]
    public void SetUp()
    {
        _ralmetraDialogService = new Mock<IRalmetraDialogService>();
        _appConfig = new Mock<IAppConfig>();
        _settingsReader = new Mock<ISettingsReader>();
        // Returns the selector's result against the current _appConfig mock, e.g. x =>
        // x.IsSignedInWithRalmetra yields whatever the test has set up, so the reader needs no
        // setup of its own per test.
        _settingsReader.Setup(x => x.GetSettings(It.IsAny<Func<IAppConfig, bool>>())).Returns<Func<IAppConfig, bool>>(ReadAppConfig);
    }

    /// <summary>
    /// Each case pairs the expected CanDeleteAccount with the sign-in flag. Only a user signed in
    /// with Ralmetra may delete the account.
    /// </summary>
    [TestCase(false, false)]
    [TestCase(true, true)]
    public void UserCanDeleteAccount_IsSignedIntoRalmetra(bool canDeleteAccount, bool isSignedIntoRalmetra)
    {
        // Arrange
        _appConfig.SetupGet(x => x.IsSignedInWithRalmetra).Returns(isSignedIntoRalmetra);
        var sut = new DeleteAccountViewModel(_ralmetraDialogService.Object, _settingsReader.Object);

        // Assert
        Assert.AreEqual(canDeleteAccount, sut.CanDeleteAccount);
    }

    [Test]
    public void NavigateBackRequestIsPublished_CancelCommand_Executed()
    {
        // Arrange
        var sut = CreateSut();
        bool wasPublished = false;
        // Subscribed before the command runs so the published value is seen; Take(1) ends the
        // subscription after the first one.
        sut.NavigateBackStream.Take(1).Subscribe(_ => wasPublished = true);

        // Act
        sut.CancelCommand.Execute(null);

        // Assert
        Assert.IsTrue(wasPublished);
    }

    [Test]
    public void ConfirmPasswordDialogsIsShown_DeleteAccountCommand_Executed()
    {
        // Arrange
        _ralmetraDialogService.Setup(x => x.ShowConfirmPasswordDialog()).Returns(Observable.Return(PasswordActionResult.Cancel));
   
        // Act
        CreateSut().DeleteAccountCommand.Execute(null);

        // Assert
        _ralmetraDialogService.Verify(x => x.ShowConfirmPasswordDialog());
    }

    /// <summary>
    /// By default the user is not signed in with Ralmetra. Tests that need deletion allowed pass
    /// true.
    /// </summary>
    private DeleteAccountViewModel CreateSut(bool isSignedIntoRalmetra = false)
    {
        _appConfig.SetupGet(x => x.IsSignedInWithRalmetra).Returns(isSignedIntoRalmetra);
        return new DeleteAccountViewModel(_ralmetraDialogService.Object, _settingsReader.Object);
    }

    private bool ReadAppConfig(Func<IAppConfig, bool> selector) => selector(_appConfig.Object);
}
