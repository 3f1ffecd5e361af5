/*
 * Tests that BrowserActionViewModel sets IsInjectingAppProxy from the browser action it was
 * navigated with and from messages the page sends back. Each test builds the view model from the
 * container and passes the action through OnNavigatedTo. It then runs NavigatedCommand to stand in
 * for the page finishing its load, and only then reads the flag. The second test also feeds a page
 * message through JavaScriptMessageReceivedCommand after the navigated step, so the flag is
 * checked after that message.
 */
using Ralmetra.Browser;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.Navigation;
using Moq;
using Newtonsoft.Json;
using NUnit.Framework;
using Prism.Navigation;
using System;

namespace Ralmetra.Tests.Browser
{
    [TestFixture]
    public class BrowserActionViewModelTests
    {
        private const string CatalogueAddress = "mobile-beta.bookshop.example";
        private const string SubscriptionUrl = "https://beta.bookshop.example/konto/subskrypcja/";
        /// <summary>
        /// Page message whose type field is APPPROXY:APP_PROXY_REGISTERED; the second test sends it
        /// to check that injection stops after this message.
        /// </summary>
        private const string AppProxyRegisteredMessage = "{\"type\":\"APPPROXY:APP_PROXY_REGISTERED\",\"data\":{\"url\":\"/useraccount/subscription/?appMode=true&os=iOS+14.8.1&sim=26003&theme=dark&v=4\",\"store\":false}}";
        /// <summary>
        /// This OPEN_BROWSER message and the next carry the same url and differ only in the
        /// external flag, true here and false below.
        /// </summary>
        private const string AppProxyOpenBrowserExternalMessage = "{\"type\":\"APPPROXY:OPEN_BROWSER\",\"data\":{\"url\":\"https://beta.bookshop.example/konto/subskrypcja/\",\"external\":true}}";
        private const string AppProxyOpenBrowserNoExternalMessage = "{\"type\":\"APPPROXY:OPEN_BROWSER\",\"data\":{\"url\":\"https://beta.bookshop.example/konto/subskrypcja/\",\"external\":false}}";

        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;


        private IContainer _container;
        private Mock<IAppNavigationService> _navigationService;
        private Mock<ISettingsReader> _settingsReader;
        private Mock<IAccountSettings> _accountSettings;
        private Mock<IAppConfig> _appConfig;
        private Mock<IPlatformInfo> _platformInfo;
        private Mock<IExternalBrowserService> _externalBrowserService;
        private Mock<IConnectivity> _connectivity;

        /// <summary>
        /// Of the six cases, only EntryPoints expects the flag to be true after the navigated step.
        /// </summary>
        [TestCase(BrowserAction.RequireToLogin, false)]
        [TestCase(BrowserAction.GetSample, false)]
        [TestCase(BrowserAction.FreeTrial, false)]
        [TestCase(BrowserAction.FreeMonth, false)]
        [TestCase(BrowserAction.GooglePass, false)]
        [TestCase(BrowserAction.EntryPoints, true)]
        public void IsInjectingAppProxy_ShouldReturnExpectedValue_WhenBrowserActionIsSubscriptionAfterWebNavigated(BrowserAction action,
            bool expectedValue)
        {
            //Arrange
            var viewModel = new BrowserActionViewModel(_container);
            // Both tests pass the same two keys, the action and LoadTargetUrl set to false, so the
            // action is the only input that varies between cases.
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add("BrowserAction", action);
            navigationParameters.Add("LoadTargetUrl", false);

            //Act
            viewModel.OnNavigatedTo(navigationParameters);
            viewModel.NavigatedCommand.Execute(null);

            //Assert
            Assert.AreEqual(expectedValue, viewModel.IsInjectingAppProxy);
        }

        [Test]
        public void IsInjectingAppProxy_ShouldReturnFalse_WhenAppProxyRegisteredWasReceived()
        {
            //Arrange
            var viewModel = new BrowserActionViewModel(_container);
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add("BrowserAction", BrowserAction.EntryPoints);
            navigationParameters.Add("LoadTargetUrl", false);

            //Act
            viewModel.OnNavigatedTo(navigationParameters);
            viewModel.NavigatedCommand.Execute(null);
            // EntryPoints on its own yields true in the case test above, so a false result here
            // can only come from this message.
            viewModel.JavaScriptMessageReceivedCommand.Execute(AppProxyRegisteredMessage);
            
            //Assert
            Assert.IsFalse(viewModel.IsInjectingAppProxy);
        }

        /// <summary>
        /// Applies the selector to the mocked account settings object, letting a test read one
        /// theme member without touching the mock directly.
        /// </summary>
        private UITheme GetAccountSettingsTheme(Func<IAccountSettings, UITheme> selector)
        {
            return selector(_accountSettings.Object);
        }

        /// <summary>
        /// Same pattern as above for a string member of the mocked app config.
        /// </summary>
        private string GetAppConfigValue(Func<IAppConfig, string> selector)
        {
            return selector(_appConfig.Object);
        }
    }
}
