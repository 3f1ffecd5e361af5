/*
 * Tests that AppLegalInfoViewModel switches its ActiveView in response to the navigation streams
 * of its two child view models, and that IsAnimationEnabled follows the platform's e-ink flag.
 * Setup builds fresh loose mocks, registers them as constants in a DryIoc adapter and installs
 * that adapter as the global IoCContainer. CreateSut then points the child mocks' streams at
 * subjects the test owns and builds the view model from IoCContainer.Instance. Tests drive
 * navigation by pushing values into those subjects and read ActiveView straight after.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Browser;
using Ralmetra.Core.Utils.Client;
using Ralmetra.MainMenu.LegalInfo;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Navigation;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.MainMenu.LegalInfo;

[TestFixture]
public class AppLegalInfoViewModelTests
{
    Mock<IAppNavigationService> _navigationService;
    Mock<IPlatformInfo> _platformInfo;
    Mock<ILegalInfoViewModel> _legalInfoViewModel;
    Mock<IBrowserActionViewModel> _browserActionViewModel;
    Mock<IDeleteAccountViewModel> _deleteAccountViewModel;

    [SetUp]
    public void Setup()
    {
        // The schedule provider is a shared singleton, so it is enabled again for each test before
        // any view model is created.
        ImmediateScheduleProvider.Instance.Init(true);

        _navigationService = new Mock<IAppNavigationService>(MockBehavior.Loose);
        _platformInfo = new Mock<IPlatformInfo>(MockBehavior.Loose);
        // This is the default for every test; the animation tests replace this setup, and with Moq
        // the latest matching setup is the one used.
        _platformInfo.Setup(x => x.IsSupportedEink).Returns(false);
        _legalInfoViewModel = new Mock<ILegalInfoViewModel>(MockBehavior.Loose);
        _browserActionViewModel = new Mock<IBrowserActionViewModel>(MockBehavior.Loose);
        _deleteAccountViewModel = new Mock<IDeleteAccountViewModel>(MockBehavior.Loose);

        // A new container per test keeps one test's mocks out of the next, because CreateSut
        // resolves everything through the global IoCContainer configured here.
        var container = new DryIocAdapter();
        container.RegisterConstant(_navigationService.Object);
        container.RegisterConstant(_platformInfo.Object);
        container.RegisterConstant(_legalInfoViewModel.Object);
        container.RegisterConstant(_browserActionViewModel.Object);
        container.RegisterConstant(_deleteAccountViewModel.Object);
        IoCContainer.ConfigureContainer(container);
    }

    [Test]
    public void Creation_NavigationRequestToDeleteAccountViewAreHandled()
    {
        // Arrange
        var legalInfoViewSubject = new Subject<LegalInfoNavigation>();
        using var sut = CreateSut(legalInfoViewSubject.AsObservable());

        // Act
        legalInfoViewSubject.OnNext(LegalInfoNavigation.DeleteAccount);

        // Assert
        Assert.AreEqual(AppLegalInfoViewModel.ViewKind.DeleteAccount, sut.ActiveView);
    }

    [Test]
    public void Creation_NavigationBackFromDeleteAccountView_AreHandled()
    {
        // Arrange
        var legalInfoViewSubject = new Subject<LegalInfoNavigation>();
        var deleteAccountSubject = new Subject<Unit>();
        using var sut = CreateSut(legalInfoViewSubject.AsObservable(), deleteAccountSubject.AsObservable());

        // Act
        legalInfoViewSubject.OnNext(LegalInfoNavigation.DeleteAccount);
        // Confirms the forward step first, so the final assert measures only the move back to
        // Legal.
        Assert.AreEqual(AppLegalInfoViewModel.ViewKind.DeleteAccount, sut.ActiveView);
        deleteAccountSubject.OnNext(Unit.Default);

        // Assert
        Assert.AreEqual(AppLegalInfoViewModel.ViewKind.Legal, sut.ActiveView);
    }

    [Test]
    public void IsAnimationEnabled_ShouldReturnTrue_WhenDeviceIsNotSupportedEink()
    {
        // Arrange
        _platformInfo.Setup(x => x.IsSupportedEink).Returns(false);

        var legalInfoViewSubject = new Subject<LegalInfoNavigation>();
        var deleteAccountSubject = new Subject<Unit>();
        using var sut = CreateSut(legalInfoViewSubject.AsObservable(), deleteAccountSubject.AsObservable());

        // Act
        sut.AppearAnimationEndCommand.Execute(null);

        // Assert
        Assert.IsTrue(sut.IsAnimationEnabled);
    }

    [Test]
    public void IsAnimationEnabled_ShouldReturnFalse_WhenDeviceIsSupportedEink()
    {
        // Arrange
        _platformInfo.Setup(x => x.IsSupportedEink).Returns(true);

        var legalInfoViewSubject = new Subject<LegalInfoNavigation>();
        var deleteAccountSubject = new Subject<Unit>();
        using var sut = CreateSut(legalInfoViewSubject.AsObservable(), deleteAccountSubject.AsObservable());

        // Act
        sut.AppearAnimationEndCommand.Execute(null);

        // Assert
        Assert.IsFalse(sut.IsAnimationEnabled);
    }

    /// <summary>
    /// Uses an empty back-navigation stream, which completes without a value, so only legal-info
    /// requests can change the view.
    /// </summary>
    private AppLegalInfoViewModel CreateSut(IObservable<LegalInfoNavigation> legalInfoNavigationStream) =>
            CreateSut(legalInfoNavigationStream, Observable.Empty<Unit>());

    private AppLegalInfoViewModel CreateSut(IObservable<LegalInfoNavigation> legalInfoNavigationStream, IObservable<Unit> deleteAccountNavigationStream)
    {
        // The stream setups are made before construction, so they are already in place whenever
        // the view model reads them.
        _legalInfoViewModel.Setup(x => x.NavigationRequestStream).Returns(legalInfoNavigationStream);
        _deleteAccountViewModel.Setup(x => x.NavigateBackStream).Returns(deleteAccountNavigationStream);
        return new AppLegalInfoViewModel(IoCContainer.Instance);
    }
}
