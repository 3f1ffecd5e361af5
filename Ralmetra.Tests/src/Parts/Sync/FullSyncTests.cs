using System.Net.Http;
using System.Reactive.Linq;
using System.Text;
using Ralmetra.Core.Api3.AvailableFormats.Client;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Download.Cover;
using Ralmetra.Mobile.Sync.Publications;
using Ralmetra.Mobile.Sync.Publications.Formats;
using Ralmetra.Mobile.Sync.Publications.Meta;
using Ralmetra.Mobile.Sync.Publications.Rating;
using Ralmetra.Mobile.Sync.Shelves;
using Ralmetra.Tests.Parts.Books;
using Optional;
using Realms;
using StubServer;

namespace Ralmetra.Tests.Parts.Sync
{
    /// <summary>
    /// The app's full sync against the book service stand-in on 127.0.0.1, into a Realm on a temp path.
    /// </summary>
    [TestFixture]
    public class FullSyncTests
    {
        private string _root;
        private BookServer _server;
        private RealmConfiguration _config;

        [SetUp]
        public void SetUp()
        {
            _root = Directory.CreateTempSubdirectory("full-sync").FullName;
            var books = Directory.CreateDirectory(Path.Combine(_root, "books")).FullName;
            File.WriteAllBytes(Path.Combine(books, "book.epub"), TestEpub.Create().ToArray());
            _server = new BookServer(LocalHttpServer.FreePort(), books, "jan", "secret");
            _server.Start();
            _config = new RealmConfiguration(Path.Combine(_root, "app.realm"));
        }

        [TearDown]
        public void TearDown()
        {
            _server.Dispose();
            Realm.DeleteRealm(_config);
            Directory.Delete(_root, true);
        }

        [Test]
        public void FullSync_PutsTheListedPublicationsIntoRealm()
        {
            var container = new DryIocAdapter();
            IoCContainer.ConfigureContainer(container);
            var realmFactory = RealmFactory.Create(Mock.Of<IRealmConfig>(c => c.RealmConfiguration == _config));
            var core = new CoreWrapper("127.0.0.1", _server.Port, "/svc/sync/core.aspx");
            long deviceId = core.ActivateDevice(Encoding.UTF8.GetBytes("jan"), Encoding.UTF8.GetBytes("secret"), Encoding.UTF8.GetBytes("phone")).DeviceId;

            var timeStats = new Mock<ITimeStatsService>();
            timeStats.Setup(t => t.GetNotSendStats()).Returns(Array.Empty<Ralmetra.Mobile.Db.Publications.Stats.ITimeStats>());

            container.RegisterConstant<IRealmFactory>(realmFactory);
            container.RegisterConstant(SettingsReader.Create(realmFactory));
            container.RegisterConstant(new Mock<ISettingsWriter>().Object);
            container.RegisterConstant(new Mock<ILogService>().Object);
            container.RegisterConstant(Mock.Of<IConnectivity>(c => c.IsConnected));
            container.RegisterConstant(new Mock<IPlatformInfo>().Object);
            container.RegisterConstant(new Mock<ILayoutInfo>().Object);
            container.RegisterConstant(timeStats.Object);
            container.RegisterConstant(new Mock<IPublicationFileService>().Object);
            container.RegisterConstant(new Mock<ICoverDownloadService>().Object);
            container.RegisterConstant(new Mock<ISynchrobookService>().Object);
            container.RegisterConstant(new Mock<IPublicationNotificationController>().Object);
            container.RegisterType<IPublicationFactory>(() => PublicationFactory.Instance);
            container.RegisterType<IPublicationSyncRepository, PublicationRepository>();
            container.RegisterType<ISyncShelvesRepository, ShelfRepository>();
            SyncServices.Register(container, _server.Port);
            container.RegisterType<ISettingsRepository, SettingsRepository>();
            AccountSettings.DefaultCountry = Country.Poland;
            ConfigIniter.InitConfig(realmFactory, Mock.Of<IPlatformInfo>());
            realmFactory.UseRepository((ISettingsRepository s) => s.AppConfig.SaveSignUpConfig("jan", "secret", deviceId, global::Ralmetra.Core.Comm.Domain.Ralmetra, Option.None<string>()));

            var requestId = Guid.NewGuid();
            var result = SyncManager.Create(container).Synchronize(SyncRequest.SyncAllRequest(requestId)).Wait();

            Assert.That(result.Match(id => id.ToString(), e => e.ToString()), Is.EqualTo(requestId.ToString()));
            var titles = realmFactory.WithRealm(realm => realmFactory.GetRealmRepository<IPublicationSyncRepository>(realm)
                .GetPublicationByRemoteId(_server.Library.Books.Single().Id).Map(p => p.Title));
            Assert.That(titles, Is.EqualTo(Option.Some(_server.Library.Books.Single().Title)));
        }
    }
}
