using System.Text;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Stats;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Tests.Parts.Books;
using Optional;
using Realms;
using StubServer;

namespace Ralmetra.Tests.Parts.Sync
{
    /// <summary>
    /// The book service stand-in on 127.0.0.1 with one book, a Realm on a temp path holding the
    /// signed-up account, and a container with what the app's connections need. The connection
    /// factory hands out plain-HTTP core connections to the stand-in and signs them in with the
    /// app's own ConnectionLoginHandler, as ConnectionFactory does.
    /// </summary>
    public sealed class ServerAccount : IDisposable
    {
        private readonly RealmConfiguration _config;

        public ServerAccount(string name)
        {
            Root = Directory.CreateTempSubdirectory(name).FullName;
            Books = Directory.CreateDirectory(Path.Combine(Root, "books")).FullName;
            File.WriteAllBytes(Path.Combine(Books, "book.epub"), TestEpub.Create().ToArray());
            Server = new BookServer(LocalHttpServer.FreePort(), Books, "jan", "secret");
            Server.Start();
            _config = new RealmConfiguration(Path.Combine(Root, "app.realm"));

            Container = new DryIocAdapter();
            IoCContainer.ConfigureContainer(Container);
            RealmFactory = Ralmetra.Mobile.Db.DataAccess.RealmFactory.Create(Mock.Of<IRealmConfig>(c => c.RealmConfiguration == _config));
            long deviceId = NewCore().ActivateDevice(Encoding.UTF8.GetBytes("jan"), Encoding.UTF8.GetBytes("secret"), Encoding.UTF8.GetBytes("phone")).DeviceId;

            var timeStats = new Mock<ITimeStatsService>();
            timeStats.Setup(t => t.GetNotSendStats()).Returns(Array.Empty<ITimeStats>());
            Ralmetra.Mobile.Db.MobileDbModuleConfiguration.ConfigureContainer(Container);
            Container.RegisterConstant<IRealmFactory>(RealmFactory);
            Container.RegisterConstant(SettingsReader.Create(RealmFactory));
            Container.RegisterConstant(new Mock<ILogService>().Object);
            Container.RegisterConstant(Mock.Of<IConnectivity>(c => c.IsConnected && c.ConnectivityChangedStream == System.Reactive.Linq.Observable.Never<NetworkConnectionInfo>()));
            Container.RegisterConstant(new Mock<IPlatformInfo>().Object);
            Container.RegisterConstant(timeStats.Object);
            Container.RegisterConstant(NewConnectionFactory().Object);
            Container.RegisterType<IConnectionLoginHandler, ConnectionLoginHandler>();
            var handlers = new Mock<IHttpHandlerFactory>();
            handlers.Setup(h => h.ProvideHandler(It.IsAny<HttpHandlerKind>())).Returns(() => new System.Net.Http.HttpClientHandler());
            Container.RegisterConstant(handlers.Object);
            AccountSettings.DefaultCountry = Country.Poland;
            Container.RegisterType<Ralmetra.Mobile.Db.Publications.IPublicationFileService>(() => new Ralmetra.Mobile.Db.Publications.PublicationFileService());
            ConfigIniter.InitConfig(RealmFactory, Mock.Of<IPlatformInfo>(p => p.DocumentsDir == Path.Combine(Root, "docs") && p.TempDir == Path.Combine(Root, "temp")));
            RealmFactory.UseRepository((ISettingsRepository s) => s.AppConfig.SaveSignUpConfig("jan", "secret", deviceId, global::Ralmetra.Core.Comm.Domain.Ralmetra, Option.None<string>()));
        }

        public string Root { get; }

        public string Books { get; }

        public BookServer Server { get; }

        public DryIocAdapter Container { get; }

        public IRealmFactory RealmFactory { get; }

        public string BaseUrl => $"http://127.0.0.1:{Server.Port}";

        /// <summary>Plain HTTP: the app's own connection goes over TLS to the production port offset.</summary>
        private CoreWrapper NewCore() => new Mock<CoreWrapper>("127.0.0.1", Server.Port, "/svc/sync/core.aspx") { CallBase = true }.Object;

        private Mock<IConnectionFactory> NewConnectionFactory()
        {
            var factory = new Mock<IConnectionFactory>();
            factory.Setup(f => f.CreateCore()).Returns(() => new Mock<CoreWrapper>("127.0.0.1", Server.Port, "/svc/sync/core.aspx") { CallBase = true }.As<IExtendedCoreConnection>().Object);
            factory.Setup(f => f.AsLoggedUser(It.IsAny<Action<ICoreConnection>>(), It.IsAny<bool>()))
                .Callback((Action<ICoreConnection> action, bool stats) => LoggedIn(c => { action(c); return 0; }, stats));
            factory.Setup(f => f.AsLoggedUser(It.IsAny<Func<ICoreConnection, Ralmetra.Core.Comm.Packets.Responses.Audio.AudioFileResponse>>(), It.IsAny<bool>()))
                .Returns((Func<ICoreConnection, Ralmetra.Core.Comm.Packets.Responses.Audio.AudioFileResponse> action, bool stats) => LoggedIn(action, stats));
            factory.Setup(f => f.AsLoggedUser(It.IsAny<Func<ICoreConnection, IEnumerable<long>>>(), It.IsAny<bool>()))
                .Returns((Func<ICoreConnection, IEnumerable<long>> action, bool stats) => LoggedIn(action, stats));
            return factory;
        }

        private T LoggedIn<T>(Func<ICoreConnection, T> action, bool stats)
        {
            var connection = NewCore();
            var login = IoCContainer.Instance.Resolve<IConnectionLoginHandler>();
            try
            {
                if (stats)
                {
                    login.LoginWithStats(connection);
                }
                else
                {
                    login.LoginWithoutStats(connection);
                }

                return action(connection);
            }
            finally
            {
                connection.Disconnect();
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            Realm.DeleteRealm(_config);
            Directory.Delete(Root, true);
        }
    }
}
