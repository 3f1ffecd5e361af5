/*
 * Unit tests for SubscriptionViewModel, with mocks of settings, configuration, platform, sync,
 * telephony and connectivity services and fixed strings for catalogue and proxy messages. The test
 * shown builds the view model from the container, publishes a browser-closed UI event and checks
 * that the sync handler ran exactly once in response.
 */
using System;
using Ralmetra.Browser;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events;
using Ralmetra.MainMenu.Subscription;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Navigation;
using Ralmetra.Sync;
using Moq;
using NUnit.Framework;
using Prism.Navigation;


namespace Ralmetra.Tests.MainMenu.Subscription;

[TestFixture]
public class SubscriptionViewModelTests
{
    private const string CatalogueAddress = "mobile-gp-beta.catalogue.example";
    private const string ChangeSubscriptionPackageLink = "/konto/subskrypcja/zmiana-pakietu/";
    private const string AppProxyOpenBrowserNoExternalMessage = "{\"type\":\"APPPROXY:OPEN_BROWSER\",\"data\":{\"url\":\"/konto/subskrypcja/zmiana-pakietu/\",\"external\":false}}";
    private const string AppProxyOpenBrowserNoExternalEmptyUrlMessage = "{\"type\":\"APPPROXY:OPEN_BROWSER\",\"data\":{\"url\":\"\",\"external\":false}}";
    private const string NormalizedSimOperator = "26606";
    private const string PlatformVersion = "Android+2.2%2";
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    private IContainer _container;
    private Mock<IAppNavigationService> _navigationService;
    private Mock<ISettingsReader> _settingsReader;
    private Mock<IAccountSettings> _accountSettings;
    private Mock<IAppConfig> _appConfig;
    private Mock<IPlatformInfo> _platformInfo;
    private Mock<ISyncHandler> _syncHandler;
    private Mock<ITelephonyManager> _telephonyManager;
    private Mock<IConnectivity> _connectivity;

    [Test]
    public void HandleBrowserClosed_BrowserIsClosed_SyncIsCalled()
    {
        // Times.Once below fails on zero calls and on two or more, so a view model that handled
        // BrowserClosed twice would fail this test.
        _syncHandler.Setup(x => x.HandleSync());
        new SubscriptionViewModel(_container);
        UiEvents.BrowserClosed.Publish(BrowserAction.None);
        _syncHandler.Verify(x => x.HandleSync(), Times.Once);
    }

    /// <summary>
    /// These overloads differ only in the selector's return type. Each applies the selector to a
    /// mock's object and returns the value it reads, so C# picks the overload from the type the
    /// lambda returns.
    /// </summary>
    private UITheme Get(Func<IAccountSettings, UITheme> selector) => selector(_accountSettings.Object);
    private string Get(Func<IAppConfig, string> selector) => selector(_appConfig.Object);
    private bool Get(Func<IAppConfig, bool> selector) => selector(_appConfig.Object);
    private long Get(Func<IAppConfig, long> selector) => selector(_appConfig.Object);
}
