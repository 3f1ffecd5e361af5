/*
 * Tests the StoreChunkBuilder extension on a mocked IMobileProcessState, checking how a body of
 * word and whitespace markup is split into a stored chunk and a remainder. Each test wires the
 * mock's getters to fixed values and to local lists, so the method changes those lists and the
 * StringBuilder directly, and the test then inspects them. The three cases vary only the body text
 * and the open-tag list: no open tags, tags still open at the cut, and tags the body closes
 * itself. Because Setup fixes each getter's return value, values the method writes through setters
 * are never read back; the tests only count the setter calls.
 */
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Extensions;
using Moq;
using NUnit.Framework;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ralmetra.Tests.Extensions
{
    public partial class MobileProcessStateExtensionsTests
    {
        /// <summary>
        /// First case: with no open tags, the chunk should end after the word that carries the
        /// period, and everything after it should stay in the body.
        /// </summary>
        [Test]
        public void StoreChunkBuilder_DoesntHaveTagsOpenedInBody_CreatesChunk()
        {
            // The first word ends with a period and the last does not, so the expected cut falls
            // right after the first closing w tag.
            StringBuilder bodyContent = new("<w fp='1'>Lorem.</w><ws> </ws><w fp='9'>Ipsum</w>");
            // Empty list handed out by the mock; StoreChunkBuilder appends to it, so the test
            // reads the stored builder back from here.
            List<(ProcessedChapterChunk.Builder Builder, int Chunk)> chunkBuilders = [];
            // Loose behavior makes any member without a setup return its default value instead of
            // throwing.
            Mock<IMobileProcessState> mobileProcessState = new(MockBehavior.Loose);
            _ = mobileProcessState.Setup(x => x.BodyContent).Returns(bodyContent);
            _ = mobileProcessState.Setup(x => x.ChunkBuilders).Returns(chunkBuilders);
            _ = mobileProcessState.Setup(x => x.ChunkAnchors).Returns([]);
            _ = mobileProcessState.Setup(x => x.ChunkStartFileOffset).Returns(0);
            _ = mobileProcessState.Setup(x => x.ChunkEndFileOffset).Returns(0);
            _ = mobileProcessState.Setup(x => x.ChunkStartFileOffsetIndex).Returns(0);
            _ = mobileProcessState.Setup(x => x.ChunkFilePositionCount).Returns(0);
            // A null list stands for no open tags; the cast lets Returns match the property's list
            // type.
            _ = mobileProcessState.Setup(x => x.TagsOpenedInBody).Returns((List<(string Tag, string Content)>)null);
            _ = mobileProcessState.Setup(x => x.TotalFilePositionCount).Returns(0);
            // These setups record the property writes the method makes; since the getters are
            // fixed, the writes do not change what later reads return.
            mobileProcessState.SetupSet(x => x.ChunkEndFileOffset = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.ChunkFilePositionCount = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.ChunkStartFileOffset = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.ChunkTotalTextLength = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.ChunkAnchors = It.IsAny<HashSet<string>>());
            mobileProcessState.SetupSet(x => x.JustStoredChunk = It.IsAny<bool>());
            mobileProcessState.SetupSet(x => x.TotalFilePositionCount = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.LastEmptyDivInText = It.IsAny<int>());

            // The same _emptyChunk is passed as the argument in all three tests.
            mobileProcessState.Object.StoreChunkBuilder(_emptyChunk);

            Assert.Multiple(() =>
            {
                // WithPercentRange yields a ProcessedChapterChunk whose Content can be compared;
                // First throws if no builder was stored.
                ProcessedChapterChunk chunk = chunkBuilders.First().Builder.WithPercentRange(0, 1);
                Assert.AreEqual("<w fp='1'>Lorem.</w>", chunk.Content);
                // The remainder starts with the whitespace element, so the cut is made right after
                // the closing tag of the sentence-ending word.
                Assert.AreEqual("<ws> </ws><w fp='9'>Ipsum</w>", bodyContent.ToString());
                Assert.AreEqual(1, chunkBuilders.Count);
                // ChunkBuilders must be read exactly once, so the method has to keep a single
                // reference to the list.
                mobileProcessState.Verify(x => x.ChunkBuilders, Times.Once);
                // Two writes are expected when part of the body is left over; the third test
                // expects only one when the body is used up.
                mobileProcessState.VerifySet(x => x.TotalFilePositionCount = It.IsAny<int>(), Times.Exactly(2));
            });
        }

        /// <summary>
        /// Second case: the same words nested in div and p elements that are still open at the cut.
        /// </summary>
        [Test]
        public void StoreChunkBuilder_HaveTagsOpenedInBody_CreatesChunkAndAddTags()
        {
            StringBuilder bodyContent = new("<div id='mydiv'><p id='mypar'><w fp='1'>Lorem.</w><ws> </ws><w fp='9'>Ipsum</w></p></div>");
            List<(ProcessedChapterChunk.Builder Builder, int Chunk)> chunkBuilders = [];
            // The outer tag comes first and the inner tag last; each entry pairs a tag name with
            // the exact opening markup to copy back.
            List<(string Tag, string Content)> tagsOpenedInBody = [
                ("div", "<div id='mydiv'>"),
                ("p", "<p id='mypar'>")
                ];
            Mock<IMobileProcessState> mobileProcessState = new(MockBehavior.Loose);
            _ = mobileProcessState.Setup(x => x.BodyContent).Returns(bodyContent);
            _ = mobileProcessState.Setup(x => x.ChunkBuilders).Returns(chunkBuilders);
            _ = mobileProcessState.Setup(x => x.ChunkAnchors).Returns([]);
            _ = mobileProcessState.Setup(x => x.ChunkStartFileOffset).Returns(0);
            _ = mobileProcessState.Setup(x => x.ChunkEndFileOffset).Returns(0);
            _ = mobileProcessState.Setup(x => x.ChunkStartFileOffsetIndex).Returns(0);
            _ = mobileProcessState.Setup(x => x.ChunkFilePositionCount).Returns(0);
            _ = mobileProcessState.Setup(x => x.TagsOpenedInBody).Returns(tagsOpenedInBody);
            _ = mobileProcessState.Setup(x => x.TotalFilePositionCount).Returns(0);
            mobileProcessState.SetupSet(x => x.ChunkEndFileOffset = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.ChunkFilePositionCount = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.ChunkStartFileOffset = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.ChunkTotalTextLength = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.ChunkAnchors = It.IsAny<HashSet<string>>());
            mobileProcessState.SetupSet(x => x.JustStoredChunk = It.IsAny<bool>());
            mobileProcessState.SetupSet(x => x.TotalFilePositionCount = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.LastEmptyDivInText = It.IsAny<int>());

            mobileProcessState.Object.StoreChunkBuilder(_emptyChunk);

            Assert.Multiple(() =>
            {
                ProcessedChapterChunk chunk = chunkBuilders.First().Builder.WithPercentRange(0, 1);
                // Closing tags are appended innermost first, p then div, so the chunk is well
                // formed on its own.
                Assert.AreEqual("<div id='mydiv'><p id='mypar'><w fp='1'>Lorem.</w></p></div>", chunk.Content);
                // The remainder is prefixed with the saved opening markup, ids included, so the
                // next chunk starts inside the same elements.
                Assert.AreEqual("<div id='mydiv'><p id='mypar'><ws> </ws><w fp='9'>Ipsum</w></p></div>", bodyContent.ToString());
                Assert.AreEqual(1, chunkBuilders.Count);
                // The list keeps both entries because both elements are still open in the
                // remainder.
                Assert.AreEqual(2, tagsOpenedInBody.Count);
                mobileProcessState.Verify(x => x.ChunkBuilders, Times.Once);
                mobileProcessState.VerifySet(x => x.TotalFilePositionCount = It.IsAny<int>(), Times.Exactly(2));
            });
        }

        /// <summary>
        /// Third case: the only period is on the last word, and the body closes every open tag
        /// itself.
        /// </summary>
        [Test]
        public void StoreChunkBuilder_HaveTagsOpenedInBody_CreatesChunkAndRemovesClosedTags()
        {
            // "Lorem" has no period and "Ipsum." does, so the cut lands at the end, after the
            // body's own closing p and div tags.
            StringBuilder bodyContent = new("<div id='mydiv'><p id='mypar'><w fp='1'>Lorem</w><ws> </ws><w fp='9'>Ipsum.</w></p></div>");
            List<(ProcessedChapterChunk.Builder Builder, int Chunk)> chunkBuilders = [];
            List<(string Tag, string Content)> tagsOpenedInBody = [
                ("div", "<div id='mydiv'>"),
                ("p", "<p id='mypar'>")
                ];
            Mock<IMobileProcessState> mobileProcessState = new(MockBehavior.Loose);
            _ = mobileProcessState.Setup(x => x.BodyContent).Returns(bodyContent);
            _ = mobileProcessState.Setup(x => x.ChunkBuilders).Returns(chunkBuilders);
            _ = mobileProcessState.Setup(x => x.ChunkAnchors).Returns([]);
            _ = mobileProcessState.Setup(x => x.ChunkStartFileOffset).Returns(0);
            _ = mobileProcessState.Setup(x => x.ChunkEndFileOffset).Returns(0);
            _ = mobileProcessState.Setup(x => x.ChunkStartFileOffsetIndex).Returns(0);
            _ = mobileProcessState.Setup(x => x.ChunkFilePositionCount).Returns(0);
            _ = mobileProcessState.Setup(x => x.TagsOpenedInBody).Returns(tagsOpenedInBody);
            _ = mobileProcessState.Setup(x => x.TotalFilePositionCount).Returns(0);
            mobileProcessState.SetupSet(x => x.ChunkEndFileOffset = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.ChunkFilePositionCount = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.ChunkStartFileOffset = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.ChunkTotalTextLength = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.ChunkAnchors = It.IsAny<HashSet<string>>());
            mobileProcessState.SetupSet(x => x.JustStoredChunk = It.IsAny<bool>());
            mobileProcessState.SetupSet(x => x.TotalFilePositionCount = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.LastEmptyDivInText = It.IsAny<int>());

            mobileProcessState.Object.StoreChunkBuilder(_emptyChunk);

            Assert.Multiple(() =>
            {
                ProcessedChapterChunk chunk = chunkBuilders.First().Builder.WithPercentRange(0, 1);
                // The whole body, with its own closing tags, goes into the chunk unchanged and no
                // tags are added.
                Assert.AreEqual("<div id='mydiv'><p id='mypar'><w fp='1'>Lorem</w><ws> </ws><w fp='9'>Ipsum.</w></p></div>", chunk.Content);
                // Nothing remains, so the body is cleared to an empty string.
                Assert.AreEqual("", bodyContent.ToString());
                Assert.AreEqual(1, chunkBuilders.Count);
                // Tags closed inside the stored chunk are removed, which leaves the list empty.
                Assert.AreEqual(0, tagsOpenedInBody.Count);
                mobileProcessState.Verify(x => x.ChunkBuilders, Times.Once);
                mobileProcessState.VerifySet(x => x.TotalFilePositionCount = It.IsAny<int>(), Times.Once);
            });
        }
    }
}
