using System.Reactive.Linq;
using Ralmetra.Core.Api3.Common;
using Ralmetra.Core.Api3.Personalization;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Platform;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.PersonalizedLists;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.IoC;
using Realms;

namespace Ralmetra.Tests.Parts.Db;

[TestFixture]
public class RealmRepositoryTests
{
    private string _path;

    [SetUp]
    public void SetUp()
    {
        _path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.realm");
        AccountSettings.DefaultCountry = Country.Poland;
        IoCContainer.ConfigureContainer(new DryIocAdapter());
    }

    [TearDown]
    public void TearDown() => Realm.DeleteRealm(new RealmConfiguration(_path));

    private static PersonalizedList List(string title, params string[] books) => new PersonalizedList
    {
        Title = title,
        ExpirationUtc = DateTime.UtcNow.AddDays(1),
        Books = books.Select((b, i) => new BookItem(i + 1, b) { Title = b }).ToArray(),
    };

    [Test]
    public void ImportedListIsReadBackAfterTheRealmIsReopened()
    {
        var config = new RealmConfiguration(_path) { SchemaVersion = 1 };
        using (var realm = Realm.GetInstance(config))
        {
            new PersonalizedListsRepository(realm).ImportPersonalizedLists(new[] { List("Picks", "Dune") });
        }

        using (var reopened = Realm.GetInstance(config))
        {
            var list = new PersonalizedListsRepository(reopened).GetAllPersonalizedPublicationLists().Single();
            Assert.That(list.Title, Is.EqualTo("Picks"));
            Assert.That(list.Publications.Select(p => p.Title), Is.EqualTo(new[] { "Dune" }));
        }
    }

    [Test]
    public void SubscriberSeesInsertsAndDeletesOfAnotherRealmOnThePath()
    {
        var config = new RealmConfiguration(_path);
        using var watching = Realm.GetInstance(config);
        var changes = new List<(int Inserted, int Deleted)>();
        using var token = new PersonalizedListsRepository(watching).GetAllNotExpiredPersonalizedPublicationLists()
            .AsRealmCollection()
            .SubscribeForNotifications((sender, change, error) =>
            {
                if (change != null) changes.Add((change.InsertedIndices.Length, change.DeletedIndices.Length));
            });

        using (var writer = Realm.GetInstance(config))
        {
            new PersonalizedListsRepository(writer).ImportPersonalizedLists(new[] { List("A"), List("B") });
            new PersonalizedListsRepository(writer).Clear();
        }

        Assert.That(changes, Is.EqualTo(new[] { (2, 0), (0, 2) }));
    }

    private static PublicationRepository Repository(Realm realm) =>
        new PublicationRepository(realm, Mock.Of<IPublicationFactory>(), Mock.Of<IPublicationNotificationController>());

    [Test]
    public void PublicationStoredByTheRepositoryIsReadBackAfterReopening()
    {
        var config = new RealmConfiguration(_path);
        using (var realm = Realm.GetInstance(config))
        {
            Repository(realm).CreatePublication("Dune");
        }

        using var reopened = Realm.GetInstance(config);
        Assert.That(Repository(reopened).GetAllPublications().Single().Title, Is.EqualTo("Dune"));
    }

    [Test]
    public void PublicationAddedInAnotherRealmReachesTheNotificationSubscriber()
    {
        ImmediateScheduleProvider.Instance.Init();
        var config = new RealmConfiguration(_path);
        IoCContainer.Instance.RegisterConstant<IRealmFactory>(RealmFactory.Create(Mock.Of<IRealmConfig>(c => c.RealmConfiguration == config)));
        RealmHolder.Init();
        RealmHolder.WaitForInit();
        PublicationNotificationService.Instance.Init();
        var added = 0;
        using var subscription = PublicationNotificationService.Instance.PublicationAddedStream.Subscribe(_ => added++);

        using (var writer = Realm.GetInstance(config))
        {
            Repository(writer).CreatePublication("Dune");
        }

        Assert.That(added, Is.EqualTo(1));
    }

    [Test]
    public void RealmConfigRunsTheMigrationStepsOnAFileOfAnOlderSchema()
    {
        using (var old = Realm.GetInstance(new RealmConfiguration(_path) { SchemaVersion = 29 }))
        {
            old.Write(() =>
            {
                old.Add(new AccountSettings { ActiveShelfSortOrderValue = (int)ShelfSortOrder.LastUpdate, ActiveKindleShelfFiltersValue = 0 });
                old.Add(new AudioSettings { AutomaticCarView = true });
            });
        }

        var paths = new Mock<IDatabasePathProvider>();
        paths.Setup(p => p.ProvideDbPath()).Returns(_path);
        IoCContainer.Instance.RegisterConstant(paths.Object);
        IoCContainer.Instance.RegisterConstant(Mock.Of<IPlatformInfo>(p => p.RequiresBluetoothPermission));

        RealmConfig.InitRealm(null);

        using var realm = RealmFactory.GetInstance(RealmConfig.Instance);
        var settings = realm.All<AccountSettings>().Single();
        Assert.That(settings.ActiveShelfSortOrder, Is.EqualTo(ShelfSortOrder.ByLastReadDateDsc));
        Assert.That(settings.ActiveKindleShelfFiltersValue, Is.EqualTo(15));
        Assert.That(realm.All<AudioSettings>().Single().AutomaticCarView, Is.False);
    }
}
