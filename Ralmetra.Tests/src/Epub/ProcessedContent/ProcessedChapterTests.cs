/*
 * NUnit tests for ProcessedChapter, which keeps a list of chunks and a cursor over them
 * (CurrentChunkIndex) and wraps a mocked source IChapter. Each test builds chunks through
 * CreateChunk, choosing their word counts, file offset ranges, percent ranges and anchors. It then
 * builds the subject through CreateSut, moves the cursor and asserts on the index, the first/last
 * flags, anchor lookup or the word total. At the first or last chunk, the next/previous content
 * checks must ask the source chapter for a neighbouring file chapter, so those tests set up and
 * verify that call on the mock.
 */
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Epub.ProcessedContent;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Epub.ProcessedContent
{
    [TestFixture]
    public class ProcessedChapterTests
    {
        /// <summary>
        /// Recreated in Setup before every test, so setups and recorded calls from one test never
        /// reach another; it is a default loose mock, so members a test leaves unconfigured return
        /// defaults instead of throwing.
        /// </summary>
        Mock<IChapter>? _epubChapter;

        [SetUp]
        public void Setup()
        {
            _epubChapter = new Mock<IChapter>();
        }

        [Test]
        public void Creation_ThrowsANE_ContentPartsIsNull()
        {
            // Each of the three constructor tests passes null for exactly one argument and valid
            // values for the other two, so each one checks a single guard.
            Assert.Throws<ArgumentNullException>(() => new ProcessedChapter(null!, new List<ProcessedChapterChunk>(), _epubChapter!.Object));
        }

        [Test]
        public void Creation_ThrowsANE_ChunksAreNull()
        {
            Assert.Throws<ArgumentNullException>(() => new ProcessedChapter(new HtmlContentParts(string.Empty, string.Empty, string.Empty), null!, _epubChapter!.Object));
        }

        [Test]
        public void Creation_ThrowsANE_SourceChapterIsNull()
        {
            Assert.Throws<ArgumentNullException>(() => new ProcessedChapter(new HtmlContentParts(string.Empty, string.Empty, string.Empty), new List<ProcessedChapterChunk>(), null!));
        }

        [Test]
        public void HasNextContent_ReturnsFalse_CurrentChunkIsLastAndSourceChapterHasNoNextChapter()
        {
            // The null return is set up explicitly so the case of having no next chapter does not
            // depend on the mock's default value.
            _epubChapter!.Setup(x => x.GetNextFileChapter()).Returns((IChapter?)null);
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(),
                CreateChunk()
            };
            var sut = CreateSut(chunks);

            // With two chunks the cursor now sits at index 1, so no later chunk exists and the
            // answer can only come from the source chapter.
            sut.MoveToLastChunk();

            Assert.IsFalse(sut.HasNextContent());

            // This checks that HasNextContent actually consulted the source chapter rather than
            // answering from the chunk list alone.
            _epubChapter.Verify(x => x.GetNextFileChapter());
        }

        [Test]
        public void HasNextContent_ReturnsTrue_CurrentChunkIsLastAndSourceChapterHasNextChapter()
        {
            // A strict mock throws on any member call that is not set up, so this test also shows
            // that HasNextContent only checks the returned chapter and never calls into it.
            Mock<IChapter> epubChapter = new Mock<IChapter>(MockBehavior.Strict);
            _epubChapter!.Setup(x => x.GetNextFileChapter()).Returns(epubChapter.Object);
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(),
                CreateChunk()
            };
            var sut = CreateSut(chunks);

            sut.MoveToLastChunk();

            Assert.IsTrue(sut.HasNextContent());

            _epubChapter.Verify(x => x.GetNextFileChapter());
        }

        [Test]
        public void HasNextContent_ReturnsTrue_CurrentChunkIsNotLast()
        {
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(),
                CreateChunk(),
                CreateChunk()
            };
            var sut = CreateSut(chunks);

            // Other tests show that MoveToNeighbor(false) steps forward, from index 0 to 1; out of
            // three chunks, chunk 2 still follows, so no mock setup is needed.
            sut.MoveToNeighbor(false);

            Assert.IsTrue(sut.HasNextContent());
        }

        [Test]
        public void HasPreviousContent_ReturnsTrue_CurrentChunkIsNotFirst()
        {
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(),
                CreateChunk(),
                CreateChunk()
            };
            var sut = CreateSut(chunks);

            // From index 1 the chunk at index 0 precedes, so the source chapter's
            // GetPrevFileChapter is never needed.
            sut.MoveToNeighbor(false);

            Assert.IsTrue(sut.HasPreviousContent());
        }

        [Test]
        public void HasPreviousContent_ReturnsFalse_CurrentChunkIsFirstAndSourceChapterHasNoPrevChapter()
        {
            _epubChapter!.Setup(x => x.GetPrevFileChapter()).Returns((IChapter?)null);
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(),
                CreateChunk()
            };
            var sut = CreateSut(chunks);

            sut.MoveToFirstChunk();

            Assert.IsFalse(sut.HasPreviousContent());

            _epubChapter.Verify(x => x.GetPrevFileChapter());
        }

        [Test]
        public void HasPreviousContent_ReturnsTrue_CurrentChunkIsFirstAndSourceChapterHasPrevChapter()
        {
            Mock<IChapter> epubChapter = new Mock<IChapter>(MockBehavior.Strict);
            // Only a non-null chapter is required here; its strictness checks that
            // HasPreviousContent does not call into it.
            _epubChapter!.Setup(x => x.GetPrevFileChapter()).Returns(epubChapter.Object);
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(),
                CreateChunk()
            };
            var sut = CreateSut(chunks);

            sut.MoveToFirstChunk();

            Assert.IsTrue(sut.HasPreviousContent());

            _epubChapter.Verify(x => x.GetPrevFileChapter());
        }

        [Test]
        public void TotalWordsCount_ContainsSumFromAllChunk()
        {
            // The total is 10 + 100 = 110; the percent range given to the second chunk has no
            // effect on the word total.
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(10),
                CreateChunk(100, 0, 100, 0.1m)
            };
            var sut = CreateSut(chunks);

            Assert.AreEqual(110, sut.TotalWordsCount);
        }

        /// <summary>
        /// Chunk 0 covers percents 0 to 0.1 and chunk 1 covers 0.1 to 1, so 0.1 lies on the shared
        /// edge and resolves to the earlier chunk, while 0.11 falls only in chunk 1.
        /// </summary>
        [TestCase(0.1, 0)]
        [TestCase(0.11, 1)]
        public void MoveToChunkWithPercent_MovesCurrentChunk_ToChunkContainsPercent(double percent, int index)
        {
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(10, 0, 100, 0m, 0.1m),
                CreateChunk(100, 0, 100, 0.1m, 1m)
            };
            var sut = CreateSut(chunks);

            // Attribute arguments cannot be decimal constants, so the percent arrives as a double
            // and is converted to decimal and then to Percent.
            sut.MoveToChunkWithPercent((Core.Utils.Client.Percent)(decimal)percent);

            Assert.AreEqual(index, sut.CurrentChunkIndex);
        }

        [TestCase(100, 0)]
        [TestCase(101, 1)]
        public void MoveToChunkWithFilePosition_MovesCurrentChunk_ToChunkContainsFilePosition(int position, int index)
        {
            // Chunk 0 spans offsets 10 to 100 and chunk 1 spans 100 to 200, so position 100 lies
            // on both edges and resolves to index 0, while 101 lies only in chunk 1.
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(10, 10, 100, 0m, 1),
                CreateChunk(10, 100, 200, 0m, 1)
            };
            var sut = CreateSut(chunks);

            sut.MoveToChunkWithFilePosition(position);

            Assert.AreEqual(index, sut.CurrentChunkIndex);
        }

        [Test]
        public void MoveToChunkWithFilePosition_MovesCurrentChunkToDefaultPosition_WhenThereIsNoChunkWithTargetPosition()
        {
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(10, 10, 100, 0m, 1),
                CreateChunk(10, 100, 200, 0m, 1)
            };
            var sut = CreateSut(chunks);

            // Position 9 falls below both ranges, so the second argument, 1, is the index the
            // cursor takes instead.
            sut.MoveToChunkWithFilePosition(9, 1);

            Assert.AreEqual(1, sut.CurrentChunkIndex);
        }

        [TestCase("anchor1", 0)]
        [TestCase("anchor2", 1)]
        public void MoveToChunkWithAnchor_MovesCurrentChunkToChunkWhichContainsFilePosition(string anchor, int index)
        {
            // Both chunks have the same offsets and percents, so only their anchors tell them
            // apart.
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(10, 0, 100, 0m, 1, "anchor1" ),
                CreateChunk(10, 0, 100, 0m, 1, "anchor2" )
            };
            var sut = CreateSut(chunks);
            sut.MoveToChunkWithAnchor(anchor);

            Assert.AreEqual(index, sut.CurrentChunkIndex);
        }

        [Test]
        public void MoveToChunkWithAnchor_MovesCurrentChunkToFallback_ThereIsNoChunkWithTargetAnchor()
        {
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(10, 0, 100, 0m, 1, "anchor1" ),
                CreateChunk(10, 0, 100, 0m, 1, "anchor2" )
            };
            var sut = CreateSut(chunks);
            // Neither chunk carries "anchor3", so the cursor moves to the fallback index 1 instead
            // of staying at 0.
            sut.MoveToChunkWithAnchor("anchor3", 1);

            Assert.AreEqual(1, sut.CurrentChunkIndex);
        }

        /// <summary>
        /// Both outcomes are covered: "anchor1" is present and "anchor4" is not.
        /// </summary>
        [TestCase("anchor1", true)]
        [TestCase("anchor4", false)]
        public void HasAnchor_ReturnsTrue_ThereIsChunkWithAnchor(string anchor, bool result)
        {
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(10, 0, 100, 0m, 1, "anchor1" ),
                CreateChunk(10, 0, 100, 0m, 1, "anchor2" )
            };
            var sut = CreateSut(chunks);

            Assert.AreEqual(result, sut.HasAnchor(anchor));
        }

        [Test]
        public void IsFirstChunk_IsTrue_CurrentChunkIndexIsZero()
        {
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(),
                CreateChunk(),
                CreateChunk()
            };
            var sut = CreateSut(chunks);

            // A newly built chapter starts at index 0 without any move call.
            Assert.IsTrue(sut.IsFirstChunk);
            Assert.AreEqual(0, sut.CurrentChunkIndex);
        }

        [Test]
        public void IsFirstChunk_IsFalse_CurrentChunkIndexIsGraterThanZero()
        {
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(),
                CreateChunk(),
                CreateChunk()
            };
            var sut = CreateSut(chunks);

            sut.MoveToNeighbor(false);

            Assert.IsFalse(sut.IsFirstChunk);
            Assert.AreEqual(1, sut.CurrentChunkIndex);
        }

        [Test]
        public void IsLastChunk_IsTrue_CurrentChunkIndexEqualToLastChunk()
        {
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(),
                CreateChunk(),
                CreateChunk()
            };
            var sut = CreateSut(chunks);

            // Two forward steps from 0 reach index 2, the last of three chunks.
            sut.MoveToNeighbor(false);
            sut.MoveToNeighbor(false);

            Assert.IsTrue(sut.IsLastChunk);
            Assert.AreEqual(2, sut.CurrentChunkIndex);
        }

        [Test]
        public void IsLastChunk_IsFalse_CurrentChunkIndexLessThanLastChunk()
        {
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(),
                CreateChunk(),
                CreateChunk()
            };
            var sut = CreateSut(chunks);

            sut.MoveToNeighbor(false);

            Assert.IsFalse(sut.IsLastChunk);
            Assert.AreEqual(1, sut.CurrentChunkIndex);
        }

        [Test]
        public void MoveToFirstChunk_SetsCurrentChunkIndexToZero()
        {
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(),
                CreateChunk(),
                CreateChunk()
            };
            var sut = CreateSut(chunks);

            // The cursor moves off index 0 first, so the later return to 0 comes from
            // MoveToFirstChunk and not from the initial state.
            sut.MoveToNeighbor(false);

            Assert.IsFalse(sut.IsFirstChunk);
            Assert.AreEqual(1, sut.CurrentChunkIndex);

            sut.MoveToFirstChunk();

            Assert.IsTrue(sut.IsFirstChunk);
            Assert.AreEqual(0, sut.CurrentChunkIndex);
        }

        [Test]
        public void MoveToLastChunk_SetsCurrentChunkIndexToLastChunkIndex()
        {
            var chunks = new List<ProcessedChapterChunk>
            {
                CreateChunk(),
                CreateChunk(),
                CreateChunk()
            };
            var sut = CreateSut(chunks);

            // These initial asserts establish the starting position, so the flags checked after
            // MoveToLastChunk can only come from that call.
            Assert.IsTrue(sut.IsFirstChunk);
            Assert.IsFalse(sut.IsLastChunk);
            Assert.AreEqual(0, sut.CurrentChunkIndex);

            sut.MoveToLastChunk();

            Assert.IsFalse(sut.IsFirstChunk);
            Assert.IsTrue(sut.IsLastChunk);
            Assert.AreEqual(2, sut.CurrentChunkIndex);
        }

        /// <summary>
        /// Every subject gets empty HTML content parts and the shared mock as its source chapter,
        /// so only the chunk list differs between tests.
        /// </summary>
        private ProcessedChapter CreateSut(IList<ProcessedChapterChunk> chunks)
        {
            return new ProcessedChapter(new HtmlContentParts(string.Empty, string.Empty, string.Empty), chunks, _epubChapter!.Object);
        }

        /// <summary>
        /// With the defaults, a chunk has 10 words, offsets 0 to 100 and percents 0 to 1. Because
        /// anchors is a params array after the optional parameters, callers that pass anchors must
        /// give every positional value first.
        /// </summary>
        private ProcessedChapterChunk CreateChunk(int wordCount = 10, int startFileOffset = 0, int endFileOffset = 100, decimal startPercent = 0m, decimal endPercent = 1m, params string[] anchors)
        {
            var anchorsSet = anchors.ToHashSet();
            // Every chunk also carries "anchor", so the tests use other names whenever anchor
            // lookup should tell chunks apart.
            anchorsSet.Add("anchor");
            // The builder takes an empty string, the anchor set, the offset range, 0 and the word
            // count; the percent range is then applied, and the result is returned as the chunk.
            return new ProcessedChapterChunk.Builder(string.Empty, anchorsSet, startFileOffset, endFileOffset, 0, wordCount).WithPercentRange(startPercent, endPercent);
        }
    }
}
