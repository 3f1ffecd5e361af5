using System.Reactive.Linq;
using Optional;
using Ralmetra.Handlers.Migration;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Publications.Stats;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Tests.Parts.App;

namespace Ralmetra.Tests.Parts.Handlers;

/// <summary>
/// The fix of time stats migrated from the old database, over a migrated database holding one
/// synchrobook whose ebook has a listening and a reading session.
/// </summary>
public class TimeStatsMigrationHandlerTests
{
    private FakeRealmConfig _database;
    private Mock<ITimeStats> _listening;
    private Mock<ITimeStats> _reading;
    private IAudiobook _audiobook;
    private Mock<ICommonSettings> _common;

    [SetUp]
    public void SetUp()
    {
        AppStartTests.InstallPlatform();
        _database = new FakeRealmConfig();
        var audiobookId = Guid.NewGuid();
        _audiobook = Mock.Of<IAudiobook>(a => a.LocalId == audiobookId && a.IsAudio);
        _listening = new Mock<ITimeStats>();
        _listening.Setup(s => s.IsAudio).Returns(true);
        _reading = new Mock<ITimeStats>();
        var ebook = Mock.Of<IEbook>(e => e.IsEbook && e.SynchrobookPartId() == audiobookId.Some()
            && e.Stats == new[] { _listening.Object, _reading.Object });
        var publications = new Mock<IPublicationMigrationRepository>();
        publications.Setup(r => r.GetPublicationsWithSynchrobooks()).Returns(new IPublication[] { ebook });
        publications.Setup(r => r.GetPublicationById(audiobookId)).Returns(Option.Some<IPublication>(_audiobook));
        _common = new Mock<ICommonSettings>();
        _common.Setup(c => c.WasDbMigrated).Returns(true);

        var container = new DryIocAdapter();
        container.RegisterConstant(RealmFactory.Create(_database));
        container.RegisterType(() => publications.Object);
        container.RegisterType(() => Mock.Of<ISettingsRepository>(r => r.Common == _common.Object));
        IoCContainer.ConfigureContainer(container);
    }

    [TearDown]
    public void TearDown() => _database.Dispose();

    [Test]
    public void AfterAnUpdate_TheListeningSessionOnTheEbook_MovesToItsAudiobook_Once()
    {
        TimeStatsMigrationHandler.ShouldFixMigratedTimeStats(3210107, 3220000);

        TimeStatsMigrationHandler.FixStatsMigration().Wait();
        TimeStatsMigrationHandler.FixStatsMigration().Wait();

        _listening.Verify(s => s.UpdatePublication(_audiobook), Times.Once);
        _reading.Verify(s => s.UpdatePublication(It.IsAny<IPublication>()), Times.Never);
    }

    [Test]
    public void WithoutAnUpdate_NothingMoves()
    {
        TimeStatsMigrationHandler.FixStatsMigration().Wait();

        _listening.Verify(s => s.UpdatePublication(It.IsAny<IPublication>()), Times.Never);
    }

    [Test]
    public void AfterAnUpdate_ADatabaseThatWasNotMigrated_IsLeftAlone()
    {
        _common.Setup(c => c.WasDbMigrated).Returns(false);
        TimeStatsMigrationHandler.ShouldFixMigratedTimeStats(3210107, 3220000);

        TimeStatsMigrationHandler.FixStatsMigration().Wait();

        _listening.Verify(s => s.UpdatePublication(It.IsAny<IPublication>()), Times.Never);
    }

    /// <summary>
    /// Broken sessions finished while an ebook and its audiobook are open in the player: the
    /// ebook's session goes on, another book's is finished.
    /// </summary>
    [Test]
    public void FinishBrokenStats_WhileAnEbookAndItsAudiobookPlay_FinishesOnlyAnotherBooksSession()
    {
        var ebookId = Guid.NewGuid();
        var playing = Mock.Of<ITimeStats>(s => s.LocalId == Guid.NewGuid() && s.Publication == Mock.Of<IPublication>(p => p.LocalId == ebookId));
        var broken = Mock.Of<ITimeStats>(s => s.LocalId == Guid.NewGuid() && s.Publication == Mock.Of<IPublication>(p => p.LocalId == Guid.NewGuid()));
        var stats = new Mock<ITimeStatsRepository>();
        stats.Setup(r => r.GetNotFinishedStats()).Returns(new[] { playing, broken });
        IoCContainer.Instance.RegisterConstant(stats.Object);

        new Ralmetra.Mobile.Domain.Publications.TimeStatsService(null).FinishBrokenStats(ebookId.Some(), _audiobook.LocalId.Some());

        stats.Verify(r => r.MarkStatsAsFinished(It.Is<IEnumerable<ITimeStats>>(marked => marked.SequenceEqual(new[] { broken }))));
    }
}
