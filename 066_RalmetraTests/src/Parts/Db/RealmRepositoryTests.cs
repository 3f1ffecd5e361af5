using Ralmetra.Core.Api3.Common;
using Ralmetra.Core.Api3.Personalization;
using Ralmetra.Mobile.Db.PersonalizedLists;
using Realms;

namespace Ralmetra.Tests.Parts.Db;

[TestFixture]
public class RealmRepositoryTests
{
    private string _path;

    [SetUp]
    public void SetUp() => _path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.realm");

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
}
