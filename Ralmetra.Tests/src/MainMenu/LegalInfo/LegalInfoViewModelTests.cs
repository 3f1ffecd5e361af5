/*
 * Tests LegalInfoViewModel built from a DryIoc container that holds only a settings reader mock.
 * The reader's GetSettings applies whatever selector it receives to a loose IAppConfig mock. Each
 * test therefore controls login state by setting IsActivated before constructing the view model.
 * Command tests subscribe to NavigationRequestStream for one target, execute the command, and
 * check that the target was published.
 */
using System;
using System.Reactive.Linq;
using Ralmetra.MainMenu.LegalInfo;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.MainMenu.LegalInfo;

[TestFixture]
public class LegalInfoViewModelTests
{
    private Mock<Mobile.Db.Settings.ISettingsReader> _settingsReader;
    private Mock<IAppConfig> _appConfig;
    private DryIocAdapter _container;

    [SetUp]
    public void SetUp()
    {
        // Left at Moq's default loose behaviour, so members with no setup return default values
        // instead of throwing.
        _appConfig = new Mock<IAppConfig>();
        _settingsReader = new Mock<Mobile.Db.Settings.ISettingsReader>();
        // The typed Returns callback passes each call's selector to GetAppConfigValue. The result
        // is computed on every call from the current _appConfig setups rather than fixed here.
        _settingsReader.Setup(x => x.GetSettings(It.IsAny<Func<IAppConfig, bool>>())).Returns<Func<IAppConfig, bool>>(GetAppConfigValue);
        _container = new DryIocAdapter();
        // Only the reader is registered; _appConfig is not in the container, and this fixture
        // reaches it only through the GetSettings setup.
        _container.RegisterConstant(_settingsReader.Object);
    }

    [Test]
    public void Construct_ThrowsNRE_ContainerIsNull()
    {
        Assert.Throws<ArgumentNullException>(() => new LegalInfoViewModel(null));
    }

    [TestCase(false, false)]
    [TestCase(true, true)]
    public void CanDeleteAccount_IsTrue_UserIsLoggedIn(bool isLoggedIn, bool expected)
    {
        // Example: with IsActivated true, a selector reading it through GetSettings yields true,
        // and CanDeleteAccount is expected to be true; false gives false.
        _appConfig.Setup(x => x.IsActivated).Returns(isLoggedIn);

        var vm = new LegalInfoViewModel(_container);

        Assert.AreEqual(expected, vm.CanDeleteAccount);
    }

    /* Operation commands */

    [Test]
    public void NavigationToRegulationsIsRequested_ShowRegulationCommand_Executes()
    {
        var sut = LegalInfoViewModel();
        var wasPublished = false;

        // The subscription is made before Execute, and Take(1) ends it after the first match. So
        // wasPublished shows whether the command published Regulations before Execute returned.
        sut.NavigationRequestStream.Where(x => x == LegalInfoNavigation.Regulations)
            .Take(1)
            .Subscribe(_ => { wasPublished = true; });

        sut.ShowRegulationCommand.Execute(null);

        Assert.IsTrue(wasPublished);
    }

    [Test]
    public void NavigationToPrivacyPolicyIsRequested_ShowPrivacyPolicyCommand_Executes()
    {
        var sut = LegalInfoViewModel();
        var wasPublished = false;

        sut.NavigationRequestStream.Where(x => x == LegalInfoNavigation.PrivacyPolicy)
            .Take(1)
            .Subscribe(_ => { wasPublished = true; });

        sut.ShowPrivacyPolicyCommand.Execute(null);

        Assert.IsTrue(wasPublished);
    }

    [Test]
    public void NavigationToSoftwareLicensesIsRequested_ShowSoftwareLicensesCommand_Executes()
    {
        var sut = LegalInfoViewModel();
        var wasPublished = false;

        sut.NavigationRequestStream.Where(x => x == LegalInfoNavigation.SoftwareLicenses)
            .Take(1)
            .Subscribe(_ => { wasPublished = true; });

        sut.ShowSoftwareLicensesCommand.Execute(null);

        Assert.IsTrue(wasPublished);
    }

    [Test]
    public void NavigationToDeleteAccountIsRequested_OpenDeleteAccountViewCommand_Executes()
    {
        var sut = LegalInfoViewModel();
        var wasPublished = false;

        sut.NavigationRequestStream.Where(x => x == LegalInfoNavigation.DeleteAccount)
            .Take(1)
            .Subscribe(_ => { wasPublished = true; });

        sut.OpenDeleteAccountViewCommand.Execute(null);

        Assert.IsTrue(wasPublished);
    }

    private LegalInfoViewModel LegalInfoViewModel(bool isLoggedIn = false)
    {
        // A later setup of IsActivated replaces any earlier one, so the value passed here is what
        // the settings reader sees.
        _appConfig.Setup(x => x.IsActivated).Returns(isLoggedIn);
        return new LegalInfoViewModel(_container);
    }

    private bool GetAppConfigValue(Func<IAppConfig, bool> selector)
    {
        return selector(_appConfig.Object);
    }
}
