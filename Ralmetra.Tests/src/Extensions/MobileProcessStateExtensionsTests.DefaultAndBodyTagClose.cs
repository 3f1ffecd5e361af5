/*
 * Exercises the HandleDefaultTagClose and HandleBodyTagClose extension methods against strict Moq
 * mocks of IMobileProcessState, so reading or writing any member that lacks a setup throws and
 * fails the test. Each behavioural test builds the state by hand: a StringBuilder for the body
 * text, a list of opened tags, and flag and offset values. It then parses one closing or
 * self-closing tag with the parser from CreateHtmlParser and calls the extension. Finally it
 * checks the mutated builder and list together with the getter and setter calls the mock recorded.
 * The null and wrong-type tests check argument validation before any behaviour is run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Tests.Utils;
using Moq;
using Majestic12;
using NUnit.Framework;

namespace Ralmetra.Tests.Extensions
{
    public partial class MobileProcessStateExtensionsTests
    {
        #region HandleDefaultTagClose Tests
        [Test]
        public void HandleDefaultTagClose_JustStoredChunkAndOpenedTagAddedEarlierToSb_RemovesTagFromListAndBody()
        {
            // The tuple texts match the end of bodyContent in list order. The assertion expects
            // "<p id='mypar'>" (14 chars) to be cut from the 30-char builder, leaving the 16-char
            // "<div id='mydiv'>".
            var tagsOpenedInBody =
                new List<(string tagName, string tagContent)>
                {
                    ("div", "<div id='mydiv'>"),
                    ("p", "<p id='mypar'>")
                };

            var bodyContent = new StringBuilder("<div id='mydiv'><p id='mypar'>");

            // With strict behaviour, every member the method touches needs a setup below; setups
            // the method never uses do no harm.
            var mobileProcessState = new Mock<IMobileProcessState>(MockBehavior.Strict);
            mobileProcessState
                .Setup(x => x.BodyContent)
                .Returns(bodyContent);
            // JustStoredChunk true is the case under test, and the assertions expect the closed
            // tag's opening text to leave BodyContent as well as the list.
            mobileProcessState
                .Setup(x => x.JustStoredChunk)
                .Returns(true);
            mobileProcessState
                .Setup(x => x.InBodyContent)
                .Returns(true);
            mobileProcessState
                .Setup(x => x.TagsOpenedInBody)
                .Returns(tagsOpenedInBody);

            mobileProcessState
                .Setup(x => x.RawCopyCurrentChunk)
                .Returns(false);
            // This permits any write under strict mode, and the VerifySet at the end pins the
            // written value to false.
            mobileProcessState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());



            // Init followed by ParseNext yields the first chunk of the input, which here is the
            // lone closing tag.
            var htmlParser = CreateHtmlParser();
            htmlParser.Init("</p>");
            var htmlChunk = htmlParser.ParseNext();

            // Act
            mobileProcessState.Object.HandleDefaultTagClose(htmlChunk, _emptyProcessorArgs);


            // Assert.Multiple reports every failed check instead of stopping at the first one.
            Assert.Multiple(() =>
            {
                Assert.AreEqual("<div id='mydiv'>", bodyContent.ToString());
                Assert.AreEqual(1, tagsOpenedInBody.Count);
                Assert.AreEqual("div", tagsOpenedInBody.First().tagName);
                mobileProcessState.VerifySet(x => x.RawCopyCurrentChunk = false);
            });
        }

        /// <summary>
        /// Mirrors the first test but with JustStoredChunk false, where only the tag list is
        /// expected to change.
        /// </summary>
        [Test]
        public void HandleDefaultTagClose_TagOpenedInBodyIsInHtmlChunk_TagRemovedFromList()
        {
            var tagsOpenedInBody =
                new List<(string tagName, string tagContent)>
                {
                    ("div", "<div id='mydiv'>"),
                    ("p", "<p id='mypar'>")
                };

            var bodyContent = new StringBuilder("<div id='mydiv'><p id='mypar'>");

            var mobileProcessState = new Mock<IMobileProcessState>(MockBehavior.Strict);
            mobileProcessState
                .Setup(x => x.BodyContent)
                .Returns(bodyContent);
            mobileProcessState
                .Setup(x => x.JustStoredChunk)
                .Returns(false);
            mobileProcessState
                .Setup(x => x.InBodyContent)
                .Returns(true);
            mobileProcessState
                .Setup(x => x.TagsOpenedInBody)
                .Returns(tagsOpenedInBody);

            mobileProcessState
                .Setup(x => x.RawCopyCurrentChunk)
                .Returns(true);
            mobileProcessState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());

            // ChunkEndFileOffset must be writable here; the assertion expects 4, the length of
            // "</p>".
            mobileProcessState.SetupSet(x => x.ChunkEndFileOffset = It.IsAny<int>());


            var htmlParser = CreateHtmlParser();
            htmlParser.Init("</p>");
            var htmlChunk = htmlParser.ParseNext();

            // Act
            mobileProcessState.Object.HandleDefaultTagClose(htmlChunk, _emptyProcessorArgs);


            Assert.Multiple(() =>
            {
                // The body keeps both opening tags because no chunk was just stored.
                Assert.AreEqual("<div id='mydiv'><p id='mypar'>", bodyContent.ToString());

                Assert.AreEqual(1, tagsOpenedInBody.Count);
                Assert.AreEqual("div", tagsOpenedInBody[0].tagName);
                // RawCopyCurrentChunk already reads true, and the test requires that the method
                // writes nothing to it.
                mobileProcessState.VerifySet(x => x.RawCopyCurrentChunk = It.IsAny<bool>(), Times.Never);
                mobileProcessState.VerifySet(x => x.ChunkEndFileOffset = 4);
            });
        }

        [Test]
        public void HandleDefaultTagClose_TagOpenedInBodyIsInHtmlChunkAndIsInstantClosedTag_TagIsNotRemovedFromList()
        {
            // A single open div checks whether a self-closing div pops a matching entry, which it
            // must not.
            var tagsOpenedInBody =
                new List<(string tagName, string tagContent)>
                {
                    ("div", "<div id='mydiv'>")
                };

            // An empty body shows that the self-closing tag adds nothing to it.
            var bodyContent = new StringBuilder("");

            var mobileProcessState = new Mock<IMobileProcessState>(MockBehavior.Strict);
            mobileProcessState
                .Setup(x => x.BodyContent)
                .Returns(bodyContent);
            mobileProcessState
                .Setup(x => x.JustStoredChunk)
                .Returns(false);
            mobileProcessState
                .Setup(x => x.InBodyContent)
                .Returns(true);
            mobileProcessState
                .Setup(x => x.TagsOpenedInBody)
                .Returns(tagsOpenedInBody);

            mobileProcessState
                .Setup(x => x.RawCopyCurrentChunk)
                .Returns(true);
            mobileProcessState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());
            mobileProcessState.SetupSet(x => x.ChunkEndFileOffset = It.IsAny<int>());


            var htmlParser = CreateHtmlParser();
            // "<div />" is 7 characters long, which matches the ChunkEndFileOffset of 7 checked
            // below.
            htmlParser.Init("<div />");
            var htmlChunk = htmlParser.ParseNext();

            // Act
            mobileProcessState.Object.HandleDefaultTagClose(htmlChunk, _emptyProcessorArgs);


            Assert.Multiple(() =>
            {
                Assert.AreEqual("", bodyContent.ToString());

                Assert.AreEqual(1, tagsOpenedInBody.Count);
                Assert.AreEqual("div", tagsOpenedInBody[0].tagName);

                // The method never reads TagsOpenedInBody, which shows the self-closing case
                // bypasses the list entirely rather than just leaving it unchanged.
                mobileProcessState.VerifyGet(x => x.TagsOpenedInBody, Times.Never);

                mobileProcessState.VerifySet(x => x.RawCopyCurrentChunk = It.IsAny<bool>(), Times.Never);
                mobileProcessState.VerifySet(x => x.ChunkEndFileOffset = 7);
            });
        }

        #endregion

        #region HandleBodyTagClose Tests

        [Test]
        public void HandleBodyTagClose_ProcessStateIsNull_ThrowsArgumentNullException()
        {
            // Casting null to IProcessState binds the extension call, so the null receiver reaches
            // the method's own argument check.
            Assert.Throws<ArgumentNullException>(() =>
                ((IProcessState)null).HandleBodyTagClose(_emptyChunk, _emptyProcessorArgs));
        }

        [Test]
        public void HandleBodyTagClose_HtmlChunkIsNull_ThrowsArgumentNullException()
        {
            // A default loose mock is enough because the expected exception comes from argument
            // checks.
            Assert.Throws<ArgumentNullException>(() =>
                new Mock<IMobileProcessState>().Object.HandleBodyTagClose(null, _emptyProcessorArgs));
        }

        [Test]
        public void HandleBodyTagClose_ProcessorArgsAreNull_ThrowsArgumentNullException()
        {
            Assert.Throws<ArgumentNullException>(() =>
                new Mock<IMobileProcessState>().Object.HandleBodyTagClose(_emptyChunk, null));
        }

        [Test]
        public void HandleBodyTagClose_ProcessStateIsNotOfTypeMobileProcessState_ThrowsArgumentOutOfRangeException()
        {
            // A mock that implements only IProcessState, and not IMobileProcessState, must be
            // rejected with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() =>
                new Mock<IProcessState>().Object.HandleBodyTagClose(_emptyChunk, _emptyProcessorArgs));
        }

        [Test]
        public void HandleBodyTagClose_TotalFilePositionGreaterThanZeroEmptyBodyContent_DoesntAlterBodyContentDoesntCreateChunk()
        {
            // An empty body with TotalFilePositionCount above zero is the case where no chunk is
            // expected.
            var bodyContent = new StringBuilder();

            var mobileProcessState = new Mock<IMobileProcessState>(MockBehavior.Strict);
            mobileProcessState
                .Setup(x => x.BodyContent)
                .Returns(bodyContent);
            mobileProcessState
                .Setup(x => x.TotalFilePositionCount)
                .Returns(1);
            // These setter setups only allow writes the method may make under strict mode; their
            // values are not asserted.
            mobileProcessState.SetupSet(x => x.ChapterWordCount = It.IsAny<int>());

            mobileProcessState.SetupSet(x => x.ChunkFilePositionCount = It.IsAny<int>());
            mobileProcessState
                .SetupGet(x => x.ChunkFilePositionCount)
                .Returns(0);

            mobileProcessState.SetupSet(x => x.ChunkStartFileOffset = It.IsAny<int>());

            mobileProcessState.SetupSet(x => x.InBodyContent = It.IsAny<bool>());
            // This setup allows TagsOpenedInBody to be replaced when the body closes.
            mobileProcessState.SetupSet(x => x.TagsOpenedInBody = It.IsAny<List<(string, string)>>());


            var htmlParser = CreateHtmlParser();
            htmlParser.Init("</body>");
            var htmlChunk = htmlParser.ParseNext();



            // Act
            mobileProcessState.Object.HandleBodyTagClose(htmlChunk, _emptyProcessorArgs);

            Assert.Multiple(() =>
            {
                Assert.AreEqual("", bodyContent.ToString());

                // ChunkBuilders has no setup here, so any access would already throw; Verify with
                // Times.Never records that no chunk builder was reached.
                mobileProcessState.Verify(x => x.ChunkBuilders, Times.Never);
            });
        }

        [Test]
        public void HandleBodyTagClose_TotalFilePositionGreaterThanZeroNonEmptyBodyContent_DoesntAlterBodyContentCreateChunk()
        {
            // A non-empty body with offsets and position counts all at zero should produce exactly
            // one builder in chunkBuilders.
            var bodyContent = new StringBuilder("<p>Lorem</p>");
            var chunkBuilders = new List<(ProcessedChapterChunk.Builder, int)>();

            var mobileProcessState = new Mock<IMobileProcessState>(MockBehavior.Strict);
            mobileProcessState
                .Setup(x => x.BodyContent)
                .Returns(bodyContent);
            mobileProcessState
                .Setup(x => x.TotalFilePositionCount)
                .Returns(1);

            mobileProcessState
                .Setup(x => x.ChunkBuilders)
                .Returns(chunkBuilders);
            // A fresh empty anchor set means the new chunk starts with no anchors supplied by the
            // test.
            mobileProcessState
                .Setup(x => x.ChunkAnchors)
                .Returns(new HashSet<string>());
            mobileProcessState
                .Setup(x => x.ChunkStartFileOffset)
                .Returns(0);
            mobileProcessState
                .Setup(x => x.ChunkEndFileOffset)
                .Returns(0);
            mobileProcessState
                .Setup(x => x.ChunkStartFileOffsetIndex)
                .Returns(0);
            mobileProcessState
                .Setup(x => x.ChunkFilePositionCount)
                .Returns(0);
            
            mobileProcessState.SetupSet(x => x.ChapterWordCount = It.IsAny<int>());

            mobileProcessState.SetupSet(x => x.ChunkFilePositionCount = It.IsAny<int>());
            // This is a second setup for the same getter, and both return 0.
            mobileProcessState
                .SetupGet(x => x.ChunkFilePositionCount)
                .Returns(0);

            mobileProcessState.SetupSet(x => x.ChunkStartFileOffset = It.IsAny<int>());

            mobileProcessState.SetupSet(x => x.InBodyContent = It.IsAny<bool>());
            mobileProcessState.SetupSet(x => x.TagsOpenedInBody = It.IsAny<List<(string, string)>>());


            var htmlParser = CreateHtmlParser();
            htmlParser.Init("</body>");
            var htmlChunk = htmlParser.ParseNext();



            // Act
            mobileProcessState.Object.HandleBodyTagClose(htmlChunk, _emptyProcessorArgs);

            Assert.Multiple(() =>
            {
                // The body text stays intact after the chunk builder is created from it.
                Assert.AreEqual("<p>Lorem</p>", bodyContent.ToString());
                Assert.AreEqual(1, chunkBuilders.Count);

                // The method reads ChunkBuilders exactly once, to append the single new entry
                // counted above.
                mobileProcessState.Verify(x => x.ChunkBuilders, Times.Once);
            });
        }

        #endregion


    }
}
