using Ralmetra.Core.Audio;
using Ralmetra.Core.Epub;

namespace Ralmetra.Tests.Parts.Books
{
    [TestFixture]
    public class AudioMetaTests
    {
        private static EpubPosition At(short chapter, int position) => new EpubPosition { chapterIndex = chapter, position = position };

        /// <summary>Two chapters, each read in its own 10-second file; written to and read back from an "ATM" meta file.</summary>
        private static OptimizedAudioMeta CreateMetaFile()
        {
            var meta = new AudioMeta(new[] { new SpineFileInfo(20, 200), new SpineFileInfo(10, 100) }, "Lector", false);
            for (short i = 0; i < 2; i++)
            {
                var mp3 = new Mp3Data(i) { Duration = TimeSpan.FromSeconds(10), Size = 160000, Title = "part " + i };
                meta.AddAudioFileSync(mp3, new[] { new MappedEpubPosition(At(i, 0), 0, 0), new MappedEpubPosition(At(i, 50), 6, 5) });
            }
            var ms = new MemoryStream();
            OptimizedAudioMeta.Store(meta, ms);
            ms.Position = 0;
            return new OptimizedAudioMeta(ms);
        }

        [Test]
        public void MapAudioToEpub_TimeBetweenEntries_GivesLastPositionBefore()
        {
            using var meta = CreateMetaFile();

            var position = meta.MapAudioToEpub(1, TimeSpan.FromSeconds(8));

            Assert.That((position.chapterIndex, position.position), Is.EqualTo(((short)1, 50)));
        }

        [Test]
        public void MapEpubPosition_PositionPastEntry_GivesItsFileAndScaledTime()
        {
            using var meta = CreateMetaFile();

            var audio = meta.MapEpubPosition(At(1, 60));

            Assert.That((audio.Mp3FileIndex, audio.SecondsOffset), Is.EqualTo((1, 7)), "6 s at offset 50 scales to 7.2 s at offset 60");
        }

        [Test]
        public void MapEpubPosition_ScaledTimePastAHalfSecond_RoundsUp()
        {
            using var meta = CreateMetaFile();

            var audio = meta.MapEpubPosition(At(1, 55));

            Assert.That((audio.Mp3FileIndex, audio.SecondsOffset), Is.EqualTo((1, 7)), "6 s at offset 50 scales to 6.6 s at offset 55");
        }
    }
}
