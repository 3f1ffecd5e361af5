/*
 * Tests two extension methods on a mobile processing state: closing-div handling and chunk
 * storing. Each test mocks IMobileProcessState with Moq, stubbing getters with fixed values and
 * accepting setters, then runs the method and checks the results. The mock returns the same
 * StringBuilder and lists the test holds, so changes made by the code under test show up in the
 * test's own variables. The div test gets its single "</div>" chunk from an HTMLparser built by a
 * helper, and the chunk test draws ten suites of sample data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Epub.Reader.Extensions;
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Extensions;
using Majestic12;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Extensions
{
    public partial class MobileProcessStateExtensionsTests
    {
        /// <summary>
        /// Empty parameterless constructor, so NUnit can create the fixture without arguments.
        /// </summary>
        public MobileProcessStateExtensionsTests()
        {
        }

        /// <summary>
        /// This case tests that for samples like this:
        ///         
        ///         <div>
        ///             <a id="id8"></a>
        ///             <div class="naglowek_numer_rozdzialu_jasny">
        ///                 <w fp='449'>ROZDZIAŁ</w>
        ///                 <ws> </ws>
        ///                 <w fp='459'>PIERWSZY</w>
        ///             </div>
        /// /!\         <div class="naglowek_tytul_rozdzialu_jasny">
        ///                 <span class="slowo_kursywa">
        ///                     <w fp='546'>obrót</w>
        ///                     <ws> </ws>
        ///                     <w fp='553'>czasoprzestrzeni</w>
        ///                 </span>
        ///             </div>
        ///             <div class="sekcja_swiatlo_male" fp='583'></div>
        /// /!\         <div class="sekcja_swiatlo_male">
        ///                 <p fp='636'>
        ///                                                                         
        ///                     <w fp='639'></w>
        ///                     <div class="zrodlo_cytatu">
        ///                       <b fp='452'></b>
        ///                     </div>
        ///                 </p>
        ///             </div>
        ///         </div>
        /// 
        /// The process cut everything from the last tag open to the end, thus erasing the
        /// the previous two open tags from text.
        /// 
        /// Our goal is to verify that this process doesn't occur.
        /// </summary>
        [Test]
        public void HandleDivTagClose_RemovesTagFromOpensTagInBody_WhenThereAreTwoSameTagsOneAfterAnother()
        {
            // Arrange
            var bodyContent = new StringBuilder("<div>" +
                                                " <a id=\"id8\"></a>" +
                                                " <div class=\"naglowek_numer_rozdzialu_jasny\"><w fp='449'>ROZDZIA&#321;</w><ws> </ws><w fp='459'>PIERWSZY</w></div>" +
                                                " <div class=\"naglowek_tytul_rozdzialu_jasny\"><span class=\"slowo_kursywa\"><w fp='546'>obr&#243;t</w><ws> </ws><w fp='553'>czasoprzestrzeni</w></span></div>" +
                                                " <div class=\"sekcja_swiatlo_male\" fp='583'></div>" +
                                                " <div class=\"sekcja_swiatlo_male\">" +
                                                " ");
            // Acts as the stack of open tags: the outer div and the last sekcja div still open;
            // only the last entry should be removed.
            var tagsOpenedInBody = new List<(string tagName, string tagValue)>
            {
                ("div", "<div>"),
                ("div", "<div class=\"sekcja_swiatlo_male\">")
            };

            // The stubbed values place the state just after the empty div with fp='583', inside a
            // new sekcja div that has no text yet.
            var mobileProcessState = new Mock<IMobileProcessState>();
            mobileProcessState.Setup(x => x.DivInvisible).Returns(false);
            // A DivTextCount of 0 marks the div being closed as holding no text.
            mobileProcessState.Setup(x => x.DivTextCount).Returns(0);
            mobileProcessState.Setup(x => x.DivOpen).Returns("<div class=\"sekcja_swiatlo_male\">");
            mobileProcessState.Setup(x => x.BodyContent).Returns(bodyContent);
            mobileProcessState.Setup(x => x.DivOpenInText).Returns(340);
            mobileProcessState.Setup(x => x.LastEmptyDivInText).Returns(339);
            mobileProcessState.Setup(x => x.LastEmptyDivOpen).Returns("<div class=\"sekcja_swiatlo_male\">");
            mobileProcessState.Setup(x => x.InBodyContent).Returns(true);
            mobileProcessState.Setup(x => x.DivOpenPosition).Returns(629);
            // Nest level 2 matches the two open divs listed above; the assert expects it to drop
            // to 1.
            mobileProcessState.Setup(x => x.DivNestLevel).Returns(2);
            mobileProcessState.Setup(x => x.DivInvisibleNestLevel).Returns(0);
            mobileProcessState.Setup(x => x.RawCopyCurrentChunk).Returns(true);
            mobileProcessState.Setup(x => x.JustStoredChunk).Returns(false);
            mobileProcessState.Setup(x => x.TagsOpenedInBody).Returns(tagsOpenedInBody);
            // The fallback close handler hands the state back unchanged, so calling it cannot
            // alter anything the assertions check.
            mobileProcessState.SetupGet(x => x.DefaultTagCloseHandler).Returns((state, _, __) =>
            {
                // This function is invoked when too short div is detected to just simply ignore it
                return state;
            });

            // Setters accept any value here; the exact values written are checked by VerifySet in
            // the assert step.
            mobileProcessState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());
            mobileProcessState.SetupSet(x => x.DivOpenPosition = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.DivOpenInText = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.DivInvisible = It.IsAny<bool>());
            mobileProcessState.SetupSet(x => x.DivOpen = It.IsAny<string>());
            mobileProcessState.SetupSet(x => x.DivNestLevel = It.IsAny<int>());

            // The parser is fed a lone closing tag, so ParseNext returns that "</div>" chunk for
            // the handler.
            var parser = CreateHtmlParser();
            parser.Init(
                "</div>");
            HTMLchunk c = parser.ParseNext();

            // Act
            var state = mobileProcessState.Object;
            // Called as a static method with the mocked state, the close-tag chunk and the shared
            // empty processor arguments.
            ProcessStateExtensions.HandleDivTagClose(state, c, _emptyProcessorArgs);

            // Assert
            Assert.Multiple(() =>
            {
                // Only the last opening sekcja div is cut from the body, leaving a single trailing
                // space; the earlier headings and the empty fp='583' div stay intact.
                Assert.AreEqual("<div>" +
                                " <a id=\"id8\"></a>" +
                                " <div class=\"naglowek_numer_rozdzialu_jasny\"><w fp='449'>ROZDZIA&#321;</w><ws> </ws><w fp='459'>PIERWSZY</w></div>" +
                                " <div class=\"naglowek_tytul_rozdzialu_jasny\"><span class=\"slowo_kursywa\"><w fp='546'>obr&#243;t</w><ws> </ws><w fp='553'>czasoprzestrzeni</w></span></div>" +
                                " <div class=\"sekcja_swiatlo_male\" fp='583'></div>" +
                                " ", bodyContent.ToString());
                // Exactly one entry remains, the outer div, showing that only the matching last
                // tag was removed.
                Assert.AreEqual(1, tagsOpenedInBody.Count);
                Assert.AreEqual("<div>", tagsOpenedInBody[0].tagValue);

                // Each div field is reset once: position and text offset to 0, the open-div text
                // to null, the invisible flag to false.
                mobileProcessState.VerifySet(x => x.DivOpenPosition = 0, Times.Once);
                mobileProcessState.VerifySet(x => x.DivOpenInText = 0, Times.Once);
                mobileProcessState.VerifySet(x => x.DivOpen = null, Times.Once);
                mobileProcessState.VerifySet(x => x.DivInvisible = false, Times.Once);
                mobileProcessState.VerifySet(x => x.DivNestLevel = 1, Times.Once);
            });

        }

        /// <summary>
        /// Each case is an index from 0 to 9 into the sample TestCases, read with ElementAt.
        /// </summary>
        [TestCase(0)]
        [TestCase(1)]
        [TestCase(2)]
        [TestCase(3)]
        [TestCase(4)]
        [TestCase(5)]
        [TestCase(6)]
        [TestCase(7)]
        [TestCase(8)]
        [TestCase(9)]
        public void StoreChunkBuilder_HaveTagsOpenedInBody_CreatesChunkWithProperTagsOpen(int dataSuite)
        {
            // Arrange
            var data = MobileProcessStateExtensionsSampleData.TestCases.ElementAt(dataSuite);
            // A new builder holds a copy of the sample body text, so the assertion can read what
            // the method left in it.
            var bodyContent = new StringBuilder(data.Setup.BodyContent);
            var mobileProcessState = new Mock<IMobileProcessState>();
            mobileProcessState.Setup(x => x.BodyContent).Returns(bodyContent);
            // The sample's own list is returned, so the count check below sees any builders the
            // method adds to it.
            mobileProcessState.Setup(x => x.ChunkBuilders).Returns(data.Setup.ChunkBuilders);

            // Setting
            mobileProcessState.Setup(x => x.ChunkAnchors).Returns(new HashSet<string>());
            // All offsets and counts start at zero, as if the chunk began at the start of the
            // file.
            mobileProcessState.Setup(x => x.ChunkStartFileOffset).Returns(0);
            mobileProcessState.Setup(x => x.ChunkEndFileOffset).Returns(0);
            mobileProcessState.Setup(x => x.ChunkStartFileOffsetIndex).Returns(0);
            mobileProcessState.Setup(x => x.ChunkFilePositionCount).Returns(0);
            mobileProcessState.Setup(x => x.TagsOpenedInBody).Returns(data.Setup.TagsOpenedInBody);
            mobileProcessState.Setup(x => x.TotalFilePositionCount).Returns(0);
            
            // Verifying sets
            mobileProcessState.SetupSet(x => x.ChunkEndFileOffset = It.IsAny<int>());
            // Setters accept any value; only the number of TotalFilePositionCount writes is
            // verified later.
            mobileProcessState.SetupSet(x => x.ChunkFilePositionCount = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.ChunkStartFileOffset = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.ChunkTotalTextLength = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.ChunkAnchors = It.IsAny<HashSet<string>>());
            mobileProcessState.SetupSet(x => x.JustStoredChunk = It.IsAny<bool>());
            mobileProcessState.SetupSet(x => x.TotalFilePositionCount = It.IsAny<int>());
            mobileProcessState.SetupSet(x => x.LastEmptyDivInText = It.IsAny<int>());

            // Act
            var state = mobileProcessState.Object;
            // Stores the sample's current chunk through the extension method; the outcome is read
            // from the mock's shared objects.
            state.StoreChunkBuilder(data.Setup.CurrentChunk);

            // Assert
            Assert.Multiple(() =>
            {
                // The first stored builder is materialised over the full 0 to 1 percent range, and
                // its content is compared with the expected content.
                var chunk = data.Setup.ChunkBuilders.First().chunkBuilder.WithPercentRange(0, 1);
                Assert.AreEqual(data.ExpectedState.ChunkContent, chunk.Content);
                Assert.AreEqual(data.ExpectedState.BodyContent, bodyContent.ToString());
                // Expected count of chunk builders after storing, read from the same list the mock
                // handed out.
                Assert.AreEqual(data.ExpectedState.ChunkCount, data.Setup.ChunkBuilders.Count);
                // Open-tag entries left after storing must match the expected count for this
                // suite.
                Assert.AreEqual(data.ExpectedState.TagOpenInBodyCount, data.Setup.TagsOpenedInBody.Count);

                // The ChunkBuilders getter must be read exactly once during the store.
                mobileProcessState.Verify(x => x.ChunkBuilders, Times.Once);
                // The number of TotalFilePositionCount writes differs per suite and is taken from
                // the expected state.
                mobileProcessState.VerifySet(x => x.TotalFilePositionCount = It.IsAny<int>(), Times.Exactly(data.ExpectedState.TotalFilePositionCountSet));
            });
        }

        /// <summary>
        /// Builds the parser used to turn markup strings into chunks for the close-tag test.
        /// </summary>
        private static HTMLparser CreateHtmlParser()
        {
            // Raw HTML is kept and entities are decoded, while comments and scripts are dropped;
            // whitespace before a tag is compressed.
            var parser = new HTMLparser
            {
                bAutoExtractBetweenTagsOnly = false,
                bAutoKeepComments = false,
                bAutoKeepScripts = false,
                bCompressWhiteSpaceBeforeTag = true,
                bKeepRawHTML = true,
                bDecodeEntities = true,
                bDecodeMiniEntities = true
            };
            // Chunk hashing is turned off and UTF-8 is set before the parser is returned to the
            // caller.
            parser.SetChunkHashMode(false);
            parser.SetEncoding(Encoding.UTF8);
            return parser;
        }

    }
}
