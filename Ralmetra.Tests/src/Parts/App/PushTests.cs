using System.Reactive.Linq;
using Microsoft.Maui.Controls;
using Optional;
using Prism.Ioc;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Comm.Push;
using Ralmetra.Core.Comm.Push.Content;
using Ralmetra.Handlers;
using Ralmetra.Log;
using Ralmetra.Main;
using Ralmetra.Mobile.Analytics;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;
using Ralmetra.Properties;
using Ralmetra.Push;
using StubServer;
using Ralmetra.Constants;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// Push messages on the app as the Android head starts it against the book service stand-in: the
/// head's push service (DroidPushService's part: no token source here) over the app's PushService.
/// </summary>
public class PushTests
{
    private string _folder;
    private BookServer _server;
    private Ralmetra.App _app;

    /// <summary>
    /// The head's push pieces; its notification of an in-app link is opened by the user at once
    /// (MainActivity hands the link to OpenAppUrlEventsHub).
    /// </summary>
    private sealed class AndroidHead : AppStartTests.AndroidHead, IPushNotificationService
    {
        public override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            base.RegisterTypes(containerRegistry);
            var container = IoCContainer.Instance;
            container.RegisterConstant(Mock.Of<IAnalyticsClient>());
            container.RegisterConstant(Mock.Of<IDeviceInfo>());
            container.RegisterConstant(Mock.Of<ITelephonyManager>());
            container.RegisterConstant(Mock.Of<ISentryLogService>());
            container.RegisterConstant<IPushNotificationService>(this);
        }

        public void Show(Message message, PushTokenType tokenType) => OpenAppUrlEventsHub.Hub.Publish(message.ActionParam);
    }

    private sealed class HeadPushService : PushService
    {
        public HeadPushService(IContainer container) : base(container)
        {
        }

        protected override void OnInit()
        {
        }

        protected override void RetrieveInstanceId()
        {
        }
    }

    [SetUp]
    public void SetUp()
    {
        _folder = Directory.CreateTempSubdirectory("push-books").FullName;
        _server = new BookServer(LocalHttpServer.FreePort(), _folder, "jan", "secret");
        _app = AppStartTests.Start(_server, new AndroidHead());
    }

    [TearDown]
    public void TearDown()
    {
        foreach (var handler in IoCContainer.Instance.ResolveAll<IHandleEvent>().OfType<IDisposable>()) handler.Dispose();
        AppStartTests.Stop(_server, _folder);
    }

    [Test]
    public void APushMessageWithAnAppUrl_ForThisSignedInPolishUser_OpensThatCataloguePage()
    {
        IoCContainer.Instance.Resolve<IAppIniter>().PreInit().Wait();
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((IAppConfig config) =>
            config.SaveSignUpConfig("jan", "secret", 7, Domain.PLAY, Option.None<string>()));
        _app.NavigateToInitialPage();
        var main = (MainViewModel)((NavigationPage)_app.GetWindow(_app).Page).CurrentPage.BindingContext;
        EventHandlers.Init();
        IoCContainer.Instance.Resolve<IPushProperties>().Init();
        var push = new HeadPushService(IoCContainer.Instance);
        push.Init();
        var message = Message.OpenInAppUrl("New audiobook", "Listen now", "/audiobooki/1234");
        message.Version = PushProtocol.OpenInAppUrl;
        message.Filter = new Filter { Country = PushLocale.Pl, LoggedIn = true, TargetUnlimitedGroups = new[] { UnlimitedState.NEW_USER } };

        push.OnMessageReceived(message, PushTokenType.Fcm);

        var catalogue = IoCContainer.Instance.Resolve<ISettingsReader>().GetSettings((IAppConfig c) => c.CatalogueAddress);
        Assert.AreEqual(MainScreenTab.Catalogue, main.CurrentTab);
        Assert.AreEqual("https://" + catalogue + "/audiobooki/1234", main.CurrentTabParameters.Map(p => p.GetValue<string>(NavigationParams.CatalogueUrl)).ValueOr(string.Empty));
    }
}
