using System.Reactive.Linq;
using Moq;
using NUnit.Framework;
using Optional;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Dialogs;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Navigation;

namespace Ralmetra.Tests.Shelf.Kindle;

public partial class DeviceActivationViewModelTests
{
    /// <summary>
    /// The view model runs on the test scheduler, with the mocks and a Kindle realm of its own;
    /// the account's name and password are the app config's.
    /// </summary>
    [SetUp]
    public void SetUp()
    {
        _schedule.Init();
        _fakeKindleRealmConfig = new FakeKindleRealmConfig();
        _kindleRealmFactory = new KindleRealmFactory(_fakeKindleRealmConfig);
        _kindleSerialNumberManager = new Mock<IKindleSerialNumberManager>();
        _appConfig = new Mock<IAppConfig>();
        _kindleUserManager = new Mock<IKindleUserManager>();
        _userManager = new Mock<IUserManager>();
        _realmFactory = new Mock<IRealmFactory>();
        _settingsRepository = new Mock<ISettingsRepository>();
        _connectivity = new Mock<IConnectivity>();
        _ralmetraDialogService = new Mock<IRalmetraDialogService>();
        _navigationService = new Mock<IAppNavigationService>();
        _kindleActivationWorkflow = new Mock<IKindleActivationWorkflow>();
        _ralmetraNavigationService = new Mock<IRalmetraNavigationService>();
        _container = new DryIocAdapter();
        ConfigureContainer();
        var appConfigProvider = new Mock<IAppConfigProvider>();
        appConfigProvider.SetupGet(x => x.UserName).Returns(() => _appConfig.Object.UserName);
        appConfigProvider.SetupGet(x => x.Password).Returns(() => _appConfig.Object.Password);
        _container.RegisterConstant(appConfigProvider.Object);
    }

    /// <summary>
    /// The signed-in account activates the device with this result.
    /// </summary>
    private void ConfigureActivationPart(Option<ActivationUnlimitedResponse, DeviceActivationError> result)
    {
        _appConfig.SetupGet(x => x.UserName).Returns(DefaultUserName.Some());
        _appConfig.SetupGet(x => x.Password).Returns(DefaultPassword.Some());
        _kindleUserManager.Setup(x => x.ActivateKindleDevice(It.IsAny<KindleDeviceSerialNumber>(), DefaultUserName, DefaultPassword)).Returns(result);
    }
}
