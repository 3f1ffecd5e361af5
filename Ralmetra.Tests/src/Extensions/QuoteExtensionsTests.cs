/*
 * NUnit tests for the extension methods on IQuote, each built on a Moq mock that sets only the
 * quote properties the method under test should read. Positions come from
 * EpubPosition.encodeLastPos(chapter, offset), and a TextStart of 0 is expected to count as an
 * invalid position. The end-position tests lay out three ProcessedChapterChunk objects whose file
 * offsets run on from one another and are computed from their text lengths. Those tests check the
 * returned Option and also how often Content and TextLength were read, so they depend on the order
 * in which the method reads the quote.
 */
using System.Text;
using Ralmetra.Core.Epub;
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Moq;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Tests.Extensions
{
    [TestFixture]
    public class QuoteExtensionsTests
    {
        [Test]
        public void CanBeHighlighted_WhenQuoteIsNull_ThrowsArgumentNullException()
        {
            // Arrange
            // Act
            // Assert
            Assert.Throws<ArgumentNullException>(() => QuoteExtensions.CanBeHighlighted(null!));
        }

        [Test]
        public void CanBeHighlighted_WhenQuoteIsRemoved_ReturnsFalse()
        {
            // Arrange
            var quote = new Mock<IQuote>();
            // TextStart is left unset here, so the loose mock returns 0 for it.
            quote.SetupGet(x => x.IsRemoved).Returns(true);

            // Act
            var result = quote.Object.CanBeHighlighted();

            // Assert
            Assert.AreEqual(false, result);
        }

        [Test]
        public void CanBeHighlighted_WhenQuoteTextStartPositionIsInvalid_ReturnsFalse()
        {
            // Arrange
            var quote = new Mock<IQuote>();
            quote.SetupGet(x => x.IsRemoved).Returns(false);
            // With IsRemoved false, a TextStart of 0 alone must be enough to make the quote
            // non-highlightable.
            quote.SetupGet(x => x.TextStart).Returns(0);

            // Act
            var result = quote.Object.CanBeHighlighted();

            // Assert
            Assert.AreEqual(false, result);
        }

        [Test]
        public void CanBeHighlighted_WhenQuoteIsNotRemovedAndTextStartPositionIsValid_ReturnsTrue()
        {
            // Arrange
            var textStart = EpubPosition.encodeLastPos(12, 345);
            var quote = new Mock<IQuote>();
            quote.SetupGet(x => x.IsRemoved).Returns(false);
            quote.SetupGet(x => x.TextStart).Returns(textStart);

            // Act
            var result = quote.Object.CanBeHighlighted();

            // Assert
            Assert.AreEqual(true, result);
        }

        [Test]
        public void GetPositionInChapter_WhenQuoteIsNull_ThrowsArgumentNullException()
        {
            // Arrange
            // Act
            // Assert
            Assert.Throws<ArgumentNullException>(() => QuoteExtensions.GetPositionInChapter(null!));
        }

        [Test]
        public void GetPositionInChapter_WhenQuoteTextStartPositionIsInvalid_ThrowsArgumentException()
        {
            // Arrange
            var quote = new Mock<IQuote>();
            quote.SetupGet(x => x.TextStart).Returns(0);

            // Act
            // Assert
            Assert.Throws<ArgumentException>(() =>
            {
                // An invalid TextStart is an argument error here, unlike CanBeHighlighted and
                // HasSameChapterIndexAs, which return false for the same input.
                quote.Object.GetPositionInChapter();
            });
        }

        [Test]
        public void GetPositionInChapter_WhenQuoteTextStartPositionIsValid_ReturnsPositionInChapter()
        {
            // Arrange
            var textStart = EpubPosition.encodeLastPos(12, 345);
            var quote = new Mock<IQuote>();
            quote.SetupGet(x => x.TextStart).Returns(textStart);

            // Act
            var result = quote.Object.GetPositionInChapter();

            // Assert
            Assert.AreEqual(345, result);
        }

        [Test]
        public void GetColorOrDefault_WhenQuoteIsNull_ThrowsArgumentNullException()
        {
            // Arrange
            // Act
            // Assert
            Assert.Throws<ArgumentNullException>(() => QuoteExtensions.GetColorOrDefault(null!));
        }

        [TestCase("#abc")]
        [TestCase("123456")]
        public void GetColorOrDefault_WhenQuoteColorIsValid_ReturnsQuoteColor(string color)
        {
            // Arrange
            var quote = new Mock<IQuote>();
            // Both a leading '#' with three hex digits and six hex digits without '#' must pass
            // through unchanged.
            quote.SetupGet(x => x.Color).Returns(color.Some());

            // Act
            var result = quote.Object.GetColorOrDefault();

            // Assert
            Assert.AreEqual(color, result);
        }

        [TestCase(null)]
        [TestCase("invalid")]
        [TestCase("#A")]
        public void GetColorOrDefault_WhenQuoteColorIsInvalid_ReturnsDefaultQuoteColor(string? color)
        {
            // Arrange
            var quote = new Mock<IQuote>();
            // With Optional, Some(null) is a present Option holding null, so the method must treat
            // a present null value as invalid too; "#A" shows that a single digit after '#' is
            // rejected.
            quote.SetupGet(x => x.Color).Returns(color.Some());

            // Act
            var result = quote.Object.GetColorOrDefault();

            // Assert
            Assert.AreEqual("#02A276", result);
        }

        [Test]
        public void HasSameChapterIndexAs_WhenQuoteIsNull_ThrowsArgumentNullException()
        {
            // Arrange
            // Act
            // Assert
            Assert.Throws<ArgumentNullException>(() =>
            {
                // The null check on the quote must run before the position argument is looked at,
                // since None alone would also give false.
                QuoteExtensions.HasSameChapterIndexAs(null!, Option.None<EpubPosition>());
            });
        }

        [Test]
        public void HasSameChapterIndexAs_WhenQuoteTextStartPositionIsInvalid_ReturnsFalse()
        {
            // Arrange
            var epubPosition = EpubPosition.decodePosition(EpubPosition.encodeLastPos(12, 345));
            var quote = new Mock<IQuote>();
            // The given position is valid here, so the false result can only come from the quote's
            // own TextStart of 0.
            quote.SetupGet(x => x.TextStart).Returns(0);

            // Act
            var result = quote.Object.HasSameChapterIndexAs(epubPosition.Some());

            // Assert
            Assert.AreEqual(false, result);
        }

        [Test]
        public void HasSameChapterIndexAs_WhenGivenPositionIsNone_ReturnsFalse()
        {
            // Arrange
            var textStart = EpubPosition.encodeLastPos(12, 345);
            var quote = new Mock<IQuote>();
            quote.SetupGet(x => x.TextStart).Returns(textStart);

            // Act
            var result = quote.Object.HasSameChapterIndexAs(Option.None<EpubPosition>());

            // Assert
            Assert.AreEqual(false, result);
        }

        [Test]
        public void HasSameChapterIndexAs_WhenGivenPositionHasDifferentChapter_ReturnsFalse()
        {
            // Arrange
            var textStart = EpubPosition.encodeLastPos(12, 456);
            // The in-chapter position 456 is equal on both sides and only the chapter differs (12
            // against 13), so the comparison must use the chapter index alone.
            var epubPosition = EpubPosition.decodePosition(EpubPosition.encodeLastPos(13, 456));
            var quote = new Mock<IQuote>();
            quote.SetupGet(x => x.TextStart).Returns(textStart);

            // Act
            var result = quote.Object.HasSameChapterIndexAs(epubPosition.Some());

            // Assert
            Assert.AreEqual(false, result);
        }

        [Test]
        public void HasSameChapterIndexAs_WhenQuoteChapterIndexIsSameAsGivenChapterIndex_ReturnsTrue()
        {
            // Arrange
            var textStart = EpubPosition.encodeLastPos(12, 345);
            // Decoding the same encoded value used for TextStart gives a matching chapter, so the
            // result must be true.
            var epubPosition = EpubPosition.decodePosition(EpubPosition.encodeLastPos(12, 345));
            var quote = new Mock<IQuote>();
            quote.SetupGet(x => x.TextStart).Returns(textStart);

            // Act
            var result = quote.Object.HasSameChapterIndexAs(epubPosition.Some());

            // Assert
            Assert.AreEqual(true, result);
        }

        [Test]
        public void GetQuoteEndFilePosition_QuoteIsNull_ThrowsArgumentNullException()
        {
            Assert.Throws<ArgumentNullException>(() =>
                QuoteExtensions.GetQuoteEndFilePosition((null as IQuote)!, new List<ProcessedChapterChunk>(), 0)
            );
        }

        [Test]
        public void GetQuoteEndFilePosition_ChunksListIsNull_ThrowsArgumentNullException()
        {
            //Arrange
            var quote = new Mock<IQuote>(MockBehavior.Strict);

            //Act
            //Assert
            Assert.Throws<ArgumentNullException>(() =>
                quote.Object.GetQuoteEndFilePosition((null as IReadOnlyList<ProcessedChapterChunk>)!, 0)
            );
        }

        [Test]
        public void GetQuoteEndFilePosition_StartFpIsNegative_ThrowsArgumentOutOfRangeException()
        {
            //Arrange
            var quote = new Mock<IQuote>(MockBehavior.Strict);

            //Act
            //Assert
            Assert.Throws<ArgumentOutOfRangeException>(() =>
                quote.Object.GetQuoteEndFilePosition(new List<ProcessedChapterChunk>(), -1)
            );
        }
        
        [Test]
        public void GetQuoteEndFilePosition_ChunksListAsReadOnlyList_TextInTheMiddleOfTheSceneAtStart()
        {
            //Arrange
            var chunk1Content = new StringBuilder()
                .AppendLine("Siema co słychać.")
                .ToString();
            var chunk2Content = new StringBuilder()
                .AppendLine("To jest ostatni chunk takiej i innej sceny.")
                    .ToString();
            var chunk3Content = new StringBuilder()
                    .AppendLine("To jest pierwszy chunk nowej sceny.")
                    .ToString();
            
            var chunk1StartFileOffset = 0;
            // End offsets are inclusive (start + length - 1), and each next chunk starts one past
            // the previous end, so the chunks cover the file with no gap or overlap.
            var chunk1EndFileOffset = chunk1StartFileOffset + chunk1Content.Length - 1;
            // AppendLine adds Environment.NewLine, so lengths include the line terminator; with
            // "\n", chunk1 is 17 + 1 = 18 characters, spanning 0..17, and chunk2 starts at 18.
            var chunk2StartFileOffset = chunk1EndFileOffset + 1;
            var chunk2EndFileOffset = chunk2StartFileOffset + chunk2Content.Length - 1;
            var chunk3StartFileOffset = chunk2EndFileOffset + 1;
            var chunk3EndFileOffset = chunk3StartFileOffset + chunk3Content.Length - 1;
            // Only text and offsets differ between the three chunks; all other chunk data comes
            // from the shared helper.
            var processedChapterChunk1 = QuoteExtensionsTests.CreateProcessedChapterChunk(chunk1Content, chunk1StartFileOffset, chunk1EndFileOffset);
            var processedChapterChunk2 = QuoteExtensionsTests.CreateProcessedChapterChunk(chunk2Content, chunk2StartFileOffset, chunk2EndFileOffset);
            var processedChapterChunk3 = QuoteExtensionsTests.CreateProcessedChapterChunk(chunk3Content, chunk3StartFileOffset, chunk3EndFileOffset);
            
            var quote = new Mock<IQuote>();
            // This text occurs in none of the three chunk texts.
            quote.Setup(x => x.Content).Returns("ale nie!".Some());
            // Setup on a property getter works like SetupGet, so Verify can count reads of it
            // below.
            quote.Setup(x => x.TextLength).Returns(8);

            //Act
            var result = quote.Object.GetQuoteEndFilePosition(new List<ProcessedChapterChunk>
            {
                processedChapterChunk1,
                processedChapterChunk2,
                processedChapterChunk3
            }, chunk2StartFileOffset);
            
            //Assert
            Assert.Multiple(() =>
            {
                // When the text is not found, the method must read Content once and return None
                // without ever reading TextLength.
                quote.Verify(x => x.Content, Times.Once);
                quote.Verify(x => x.TextLength, Times.Never);
                Assert.AreEqual(false, result.HasValue);
            });
        }

        [Test]
        public void GetQuoteEndFilePosition_ChunksListAsReadOnlyList_TextInTheMiddleOfTheSceneAtEnd()
        {
                        //Arrange
            var chunk1Content = new StringBuilder()
                .AppendLine("Siema co słychać.")
                .ToString();
            var chunk2Content = new StringBuilder()
                    .AppendLine("To jest ostatni chunk takiej i innej sceny.")
                .ToString();
            var chunk3Content = new StringBuilder()
                    .AppendLine("To jest pierwszy chunk nowej sceny.")
                    .ToString();
            
            var chunk1StartFileOffset = 0;
            var chunk1EndFileOffset = chunk1StartFileOffset + chunk1Content.Length - 1;
            var chunk2StartFileOffset = chunk1EndFileOffset + 1;
            var chunk2EndFileOffset = chunk2StartFileOffset + chunk2Content.Length - 1;
            var chunk3StartFileOffset = chunk2EndFileOffset + 1;
            var chunk3EndFileOffset = chunk3StartFileOffset + chunk3Content.Length - 1;
            var processedChapterChunk1 = QuoteExtensionsTests.CreateProcessedChapterChunk(chunk1Content, chunk1StartFileOffset, chunk1EndFileOffset);
            var processedChapterChunk2 = QuoteExtensionsTests.CreateProcessedChapterChunk(chunk2Content, chunk2StartFileOffset, chunk2EndFileOffset);
            var processedChapterChunk3 = QuoteExtensionsTests.CreateProcessedChapterChunk(chunk3Content, chunk3StartFileOffset, chunk3EndFileOffset);
            
            var quote = new Mock<IQuote>();
            // "takiej" occurs exactly once, inside the single line of chunk2, which is also where
            // the search starts.
            quote.Setup(x => x.Content).Returns("takiej".Some());
            quote.Setup(x => x.TextLength).Returns(7);

            //Act
            var result = quote.Object.GetQuoteEndFilePosition(new List<ProcessedChapterChunk>
            {
                processedChapterChunk1,
                processedChapterChunk2,
                processedChapterChunk3
            }, chunk2StartFileOffset);
            
            //Assert
            Assert.Multiple(() =>
            {
                quote.Verify(x => x.Content, Times.Once);
                // A match must lead to exactly one read of TextLength, next to the single read of
                // Content.
                quote.Verify(x => x.TextLength, Times.Once);
                // ValueOrFailure throws when the Option is None, so this line also asserts that a
                // value was found.
                Assert.AreEqual(212, Optional.Unsafe.OptionUnsafeExtensions.ValueOrFailure(result));
            });
        }
        
        [Test]
        public void GetQuoteEndFilePosition_ChunksListAsReadOnlyList_TextInTheEndOfTheSceneAtTheEnd()
        {
            //Arrange
            var chunk1Content = new StringBuilder()
                .AppendLine("Siema co słychać.")
                .ToString();
            var chunk2Content = new StringBuilder()
                .AppendLine("To jest ostatni chunk takiej i innej sceny.")
                .AppendLine("A tutaj otaczam słowem końcowym, takiej")
                .ToString();
            var chunk3Content = new StringBuilder()
                .AppendLine("To jest pierwszy chunk nowej sceny.")
                .ToString();
            
            var chunk1StartFileOffset = 0;
            var chunk1EndFileOffset = chunk1StartFileOffset + chunk1Content.Length - 1;
            var chunk2StartFileOffset = chunk1EndFileOffset + 1;
            var chunk2EndFileOffset = chunk2StartFileOffset + chunk2Content.Length - 1;
            var chunk3StartFileOffset = chunk2EndFileOffset + 1;
            var chunk3EndFileOffset = chunk3StartFileOffset + chunk3Content.Length - 1;
            var processedChapterChunk1 = QuoteExtensionsTests.CreateProcessedChapterChunk(chunk1Content, chunk1StartFileOffset, chunk1EndFileOffset);
            var processedChapterChunk2 = QuoteExtensionsTests.CreateProcessedChapterChunk(chunk2Content, chunk2StartFileOffset, chunk2EndFileOffset);
            var processedChapterChunk3 = QuoteExtensionsTests.CreateProcessedChapterChunk(chunk3Content, chunk3StartFileOffset, chunk3EndFileOffset);
            
            var quote = new Mock<IQuote>();
            quote.Setup(x => x.Content).Returns("takiej".Some());
            quote.Setup(x => x.TextLength).Returns(7);

            //Act
            var result = quote.Object.GetQuoteEndFilePosition(new List<ProcessedChapterChunk>
            {
                processedChapterChunk1,
                processedChapterChunk2,
                processedChapterChunk3
            }, chunk2StartFileOffset);
            
            //Assert
            Assert.Multiple(() =>
            {
                quote.Verify(x => x.Content, Times.Once);
                quote.Verify(x => x.TextLength, Times.Once);
                // The expected end here is 223 rather than the 212 of the single-occurrence case,
                // with the same start offset and the same Content and TextLength.
                Assert.AreEqual(223, Optional.Unsafe.OptionUnsafeExtensions.ValueOrFailure(result));
            });
        }
        
        private static ProcessedChapterChunk CreateProcessedChapterChunk(
            string content,
            int startFileOffset,
            int endFileOffset
        )
        {
            // Every chunk gets an empty string set, 0 for the last two constructor arguments and a
            // percent range of 0 to 1, so only content and file offsets set chunks apart.
            var builder = new ProcessedChapterChunk.Builder(content, new HashSet<string>(), startFileOffset, endFileOffset, 0, 0);
            return builder.WithPercentRange(0m, 1m);
        }
    }
}
