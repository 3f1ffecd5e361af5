using System;
using System.Reactive.Linq;
using Moq;
using Mopups.Interfaces;
using NUnit.Framework;
using Optional;
using Ralmetra.Api.Auth.Interfaces;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs.Password;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;

namespace Ralmetra.Tests.Dialogs.Password;

public partial class ConfirmPasswordDialogModelTests
{
    [SetUp]
    public void SetUp()
    {
        ImmediateScheduleProvider.Instance.Init(true);
        _connectivity = new Mock<IConnectivity>();
        _catalogueConnection = new Mock<IExtendedCatalogueConnection>();
        _resolver = new Mock<IResolverApi>();
        _connectionFactory = new Mock<IConnectionFactory>();
        _connectionFactory.Setup(x => x.CreateCatalogue()).Returns(_catalogueConnection.Object);
        _connectionFactory.Setup(x => x.CreateResolver()).Returns(_resolver.Object);
        _userManager = new Mock<IUserManager>();
        _appConfig = new Mock<IAppConfig>();
        _settingsReader = new Mock<ISettingsReader>();
        _settingsReader.Setup(x => x.GetSettings(It.IsAny<Func<IAppConfig, Option<string>>>())).Returns<Func<IAppConfig, Option<string>>>(GetAppConfigValue);
        _settingsReader.Setup(x => x.GetSettings(It.IsAny<Func<IAppConfig, Domain>>())).Returns<Func<IAppConfig, Domain>>(GetAppConfigDomain);
        _platformInfo = new Mock<IPlatformInfo>();
        _popupNavigation = new Mock<IPopupNavigation>();
    }

    /// <summary>
    /// The dialog for an account whose password is storedPassword; typed, when not empty, is
    /// entered as the user types it.
    /// </summary>
    private ConfirmPasswordDialogModel CreateSut(string storedPassword, string typed)
    {
        _appConfig.SetupGet(x => x.Password).Returns(storedPassword.Some());
        var container = new DryIocAdapter();
        container.RegisterConstant(_connectivity.Object);
        container.RegisterConstant(_connectionFactory.Object);
        container.RegisterConstant(_userManager.Object);
        container.RegisterConstant(_settingsReader.Object);
        container.RegisterConstant(_platformInfo.Object);
        container.RegisterConstant(_popupNavigation.Object);
        var sut = new ConfirmPasswordDialogModel(container);
        if (typed.Length > 0)
        {
            sut.Password = typed;
        }
        return sut;
    }
}
