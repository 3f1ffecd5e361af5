using Ralmetra.Core.Comm.Unlimited;

namespace Ralmetra.Tests.Parts.Comm
{
    public class ReadRegionsTests
    {
        private static ReadRegions Read(short chapter, int words, int first, int last)
        {
            var regions = new ReadRegions();
            regions.EnteredChapter(chapter, words);
            regions.ReadWords(first, last);
            return regions;
        }

        [Test]
        public void SerializedRegionsParseBack()
        {
            var regions = Read(0, 10, 0, 9);
            regions.EnteredChapter(1, 100);
            regions.ReadWords(10, 19);

            var copy = new ReadRegions(regions.Serialize(), true);

            Assert.That(copy.IsChapterFullyRead(0), Is.True);
            var region = copy.GetPartialChapters().Single().GetRegions().Single();
            Assert.That((region.FirstWord, region.LastWord), Is.EqualTo((10, 19)));
        }

        [Test]
        public void DiffKeepsOnlyWordsTheOtherHasNotRead()
        {
            var regions = Read(1, 100, 10, 19);

            var diff = regions.Diff(Read(1, 100, 10, 14));

            var region = diff.GetPartialChapters().Single().GetRegions().Single();
            Assert.That((region.FirstWord, region.LastWord), Is.EqualTo((15, 19)));
        }

        [Test]
        public void TwoWordsReadAreCounted()
        {
            var regions = new ReadRegions();
            regions.EnteredChapter(1, 100);

            Assert.That(regions.ReadWords(10, 11), Is.EqualTo(2));
        }

        [Test]
        public void DiffLeavesOutEachRegionTheOtherHasRead()
        {
            var other = Read(1, 100, 12, 14);
            other.ReadWords(20, 22);

            var diff = Read(1, 100, 10, 29).Diff(other);

            var regions = diff.GetPartialChapters().Single().GetRegions().Select(r => (r.FirstWord, r.LastWord));
            Assert.That(regions, Is.EqualTo(new[] { (10, 11), (15, 19), (23, 29) }));
        }
    }
}
