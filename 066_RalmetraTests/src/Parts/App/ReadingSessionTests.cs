using Optional;
using Optional.Unsafe;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Stats;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.IoC;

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
}
