using Optional;
using Optional.Unsafe;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Stats;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Viewer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The reading session in ReaderTests' app: pages the page reports as shown are counted with the
/// time they stayed, and closing the reader stores the session in the time stats.
/// </summary>
public partial class ReaderTests
{
    [Test]
    public async Task PagesReadAndReaderClosed_StoreTheReadingSessionsTimeAndWords()
    {
        var now = DateTimeOffset.Now;
        var clock = new Mock<IDateTimeOffsetService>();
        clock.Setup(c => c.Now).Returns(() => now);
        DateTimeOffsetProvider.Setup(() => clock.Object);
        try
        {
            var (id, viewer, _) = await ImportAndRead(WriteEpub(_folder, ("Początek", "<p>Ala ma kota i psa oraz rybkę.</p>")));
            var fp = viewer.CurrentChapter.ValueOrFailure().CurrentChunk.StartFileOffset;

            viewer.ProcessJavaScriptMessage($"{{\"fp\":{fp},\"first\":0,\"last\":3}}");
            now += TimeSpan.FromSeconds(20);
            viewer.ProcessJavaScriptMessage($"{{\"fp\":{fp},\"first\":4,\"last\":7}}");
            now += TimeSpan.FromSeconds(30);
            viewer.Destroy();

            var session = IoCContainer.Instance.Resolve<IRealmFactory>().UseRepository<ITimeStatsRepository, (int, int, bool)>(r =>
                r.GetNotSendStats().Where(s => s.Publication?.LocalId == id).Select(s => (s.LengthInSeconds, s.WordCount.ValueOr(0), s.IsFinished)).Single());
            Assert.AreEqual((50, 8, true), session);
        }
        finally
        {
            DateTimeOffsetProvider.Setup(() => DateTimeOffsetService.Instance);
        }
    }

    [Test]
    public async Task ProgressTracker_ProgressOnlyGrows_AndAt95PercentFinishesTheBookOnlyAfterReadingTime()
    {
        var (id, viewer, _) = await ImportAndRead(WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>")));
        viewer.Destroy();
        var realmFactory = IoCContainer.Instance.Resolve<IRealmFactory>();
        var tracker = IoCContainer.Instance.Resolve<IViewerBookProgressTracker, Guid>(id);
        (int, bool) Book() => realmFactory.UseRepository<IPublicationRepository, (int, bool)>(r =>
            r.GetEbookById(id).Map(e => (e.Progress, e.EndDate.HasValue)).ValueOrFailure());

        tracker.SaveProgress(40);
        tracker.SaveProgress(30);
        Assert.AreEqual((40, false), Book());
        tracker.SaveProgress(96);
        Assert.AreEqual((96, false), Book());
        realmFactory.UseRepository<IPublicationRepository>(r => r.GetEbookById(id).MatchSome(e => e.UpdateTotalTimeSpentSeconds(10)));
        tracker.SaveProgress(97);
        Assert.AreEqual((97, true), Book());
    }

    [Test]
    public async Task ProgressTracker_ReportsOnlyAfterMoreThan200WordsReadInARow_InASessionPastItsMinimumTime()
    {
        var (id, viewer, _) = await ImportAndRead(WriteEpub(_folder, ("Początek", "<p>Ala ma kota.</p>")));
        viewer.Destroy();
        var tracker = IoCContainer.Instance.Resolve<IViewerBookProgressTracker, Guid>(id);
        var later = tracker.MinTimeToStartProgressTracking + TimeSpan.FromSeconds(1);

        Assert.IsFalse(tracker.CheckProgress(0, 0, 149, later));
        Assert.IsFalse(tracker.CheckProgress(0, 150, 299, tracker.MinTimeToStartProgressTracking));
        Assert.IsTrue(tracker.CheckProgress(0, 300, 449, later));
        Assert.IsFalse(tracker.CheckProgress(0, 1000, 1149, later));
        Assert.IsTrue(tracker.CheckProgress(1, 0, 149, later));
    }
}
