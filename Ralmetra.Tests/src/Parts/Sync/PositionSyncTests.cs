using System.Reactive.Linq;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Sync.Position;
using Optional;

namespace Ralmetra.Tests.Parts.Sync
{
    /// <summary>
    /// Reading positions through PositionSyncService and PositionSyncHandler against the book
    /// service stand-in.
    /// </summary>
    [TestFixture]
    public class PositionSyncTests
    {
        private ServerAccount _account;

        [SetUp]
        public void SetUp() => _account = new ServerAccount("position-sync");

        [TearDown]
        public void TearDown() => _account.Dispose();

        [Test]
        public async Task SentPosition_ComesBackAsTheRemotePosition()
        {
            var book = _account.Server.Library.Books.Single();
            var publication = new Publication
            {
                RemoteId = book.Id, Version = book.Version, Title = book.Title,
                LastAccessValue = DateTimeOffset.Now, LastAccessPositionValue = 4242,
            };
            _account.RealmFactory.WithRealm(realm => realm.Write(() => realm.Add(publication)));
            _account.Container.RegisterType<IPositionSyncHandler, PositionSyncHandler>();
            var service = new PositionSyncService(_account.Container);
            var remote = new List<RemotePositionResult>();
            using var subscription = service.RemotePositionStream.Subscribe(remote.Add);

            await service.SendPosition(publication.LocalId, Guid.NewGuid());
            await service.GetRemotePosition(publication.LocalId, Option.Some(7L));

            Assert.That(remote.Select(r => (r.LocalId, r.RemotePosition, r.LocalPosition)),
                Is.EqualTo(new[] { (publication.LocalId, 4242L, Option.Some(7L)) }));
        }
    }
}
