/*
 * Tests the IQuoteDescription extension methods on Moq mocks. EncodePosition must equal
 * EpubPosition.encodeLastPos for the mocked chapter index and offset. FormatSelectedText must turn
 * line breaks, tabs and repeated spaces into single spaces and strip soft hyphens.
 */
using Ralmetra.Core.Epub;
using Ralmetra.TextFragment;
using NUnit.Framework;
using Moq;

namespace Ralmetra.Tests.TextFragment;

public class QuoteDescriptionExtensionsTests
{
    [TestCase((short)0, 0)]
    [TestCase((short)1, 2)]
    public void EncodePosition_ShouldReturnEpubPosition_ForGivenChapterIndexAndOffset(
        short chapterIndex, int offset)
    {
        Mock<IQuoteDescription> quoteDescription = new Mock<IQuoteDescription>();
        quoteDescription.SetupAllProperties();
        quoteDescription.SetupGet(x => x.ChapterIndex).Returns(chapterIndex);
        quoteDescription.SetupGet(x => x.Offset).Returns(offset);
        
        long expected = EpubPosition.encodeLastPos(chapterIndex, offset);
        long actual = quoteDescription.Object.EncodePosition();
        
        Assert.AreEqual(expected, actual);
    }
    
    /// <summary>
    /// Soft hyphens are removed whether written as the decimal entity &amp;#173;, the named entity
    /// &amp;shy;, the hex entity &amp;#xAD; or the raw U+00AD character, alone or mixed in one
    /// string.
    /// </summary>
    [TestCase("this\nis\ran  EXAMPLE  of\tselected text", "this is an EXAMPLE of selected text")]
    [TestCase("trzy&#173;dzie&shy;sto&#xAD;let&#173;nim" , "trzydziestoletnim")]
    [TestCase("trzy\u00ADdzie&shy;sto\u00ADlet&#173;nim", "trzydziestoletnim")]
    public void FormatSelectedText_ShouldReturnFormattedText_ForGivenSelectedText(
        string selectedText, string formattedText)
    {
        Mock<IQuoteDescription> quoteDescription = new Mock<IQuoteDescription>();
        quoteDescription.SetupAllProperties();
        quoteDescription.SetupGet(x => x.SelectedText).Returns(selectedText);
        
        string actual = quoteDescription.Object.FormatSelectedText();
        
        Assert.AreEqual(formattedText, actual);
    }
}
