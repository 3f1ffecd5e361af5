/*
 * These tests cover extension methods on process-state objects that handle HTML open and close
 * tags. They check how the `<html>` tag gets its `lang` attributes, how arguments are checked, and
 * what the default open-tag handler does. That handler can record tags opened in the body, collect
 * `id` anchors and move the chunk end offset. Each test mocks `IMobileProcessState` with Moq and
 * feeds a snippet to the Majestic12 parser. It passes only the first parsed chunk to the method
 * under test, then checks which mocked properties were read or written. The language tests also
 * set `OpfLanguages` on the class's `_epubContainer` mock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Extensions;
using Moq;
using NUnit.Framework;

using Parser = Majestic12.HTMLparser;
using Chunk = Majestic12.HTMLchunk;

namespace Ralmetra.Tests.Extensions;

public partial class MobileProcessStateExtensionsTests
{
    /// <summary>
    /// The `lang` value is expected to come from the head of `OpfLanguages`, which holds "pl" ahead
    /// of "de".
    /// </summary>
    [Test]
    public void HandleHtmlTagOpen_NoLangAttributesOpfLanguagesPresent_FirstOpfLanguageIsUsed()
    {
        // Arrange
        var mobileProcessState = new Mock<IMobileProcessState>();
        // `HandleHtmlTagOpen` is given the class's `_defaultTagOpenHandler` mock through this
        // property, so no real handler is needed.
        mobileProcessState.SetupGet(x => x.DefaultTagOpenHandler)
            .Returns(_defaultTagOpenHandler.Object);
        // Setup set to do nothing in case there is a test case where this property is set
        mobileProcessState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());

        // This is the language the handler should fall back on when the OPF list gives none it can
        // use.
        mobileProcessState.SetupGet(x => x.HyphenationFallbackLanguage).Returns("pl");
        // `Returns` gets one `StringBuilder` instance, so every read of the property yields the
        // same builder. The assert therefore sees exactly what the handler appended.
        mobileProcessState.Setup(x => x.HtmlAndHeadContent).Returns(new StringBuilder());
        
        // The list order matters: "pl" comes first and is the value expected in the output.
        _epubContainer.Setup(x => x.OpfLanguages).Returns(new List<string> { "pl", "de" });

        // Act
        var parser = CreateHtmlParser();
        // `Init` must come before `ParseNext`. The first chunk is the `<html>` open tag, and
        // `</html>` is never parsed in this test.
        parser.Init("<html></html>");
        var chunk = parser.ParseNext();
        // The handler should write the tag with both `lang` and `xml:lang`, each single-quoted.
        mobileProcessState.Object.HandleHtmlTagOpen(chunk, _emptyProcessorArgs);

        // Assert
        Assert.AreEqual("<html lang='pl' xml:lang='pl'>",
            mobileProcessState.Object.HtmlAndHeadContent.ToString());
    }
    
    /// <summary>
    /// Here no OPF language can be used, so the output must take the fallback instead.
    /// </summary>
    [Test]
    public void HandleHtmlTagOpen_NoLangAttributesOpfLanguageNotSupported_FallbackLanguageIsUsed()
    {
        // Arrange
        var mobileProcessState = new Mock<IMobileProcessState>();
        mobileProcessState.SetupGet(x => x.DefaultTagOpenHandler)
            .Returns(_defaultTagOpenHandler.Object);
        // Setup set to do nothing in case there is a test case where this property is set
        mobileProcessState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());
        mobileProcessState.SetupGet(x => x.HyphenationFallbackLanguage).Returns("pl");
        mobileProcessState.Setup(x => x.HtmlAndHeadContent).Returns(new StringBuilder());
        // "fr" is the only OPF language, and the test expects it to be passed over in favour of
        // the fallback "pl".
        _epubContainer.Setup(x => x.OpfLanguages).Returns(new List<string> { "fr" });

        // Act
        var parser = CreateHtmlParser();
        parser.Init("<html></html>");
        var chunk = parser.ParseNext();
        mobileProcessState.Object.HandleHtmlTagOpen(chunk, _emptyProcessorArgs);

        // Assert
        Assert.AreEqual("<html lang='pl' xml:lang='pl'>",
            mobileProcessState.Object.HtmlAndHeadContent.ToString());
    }
    
    [Test]
    public void HandleHtmlTagOpen_NoLangAttributesNoOpfLanguages_FallbackLanguageIsUsed()
    {
        // Arrange
        var mobileProcessState = new Mock<IMobileProcessState>();
        mobileProcessState.SetupGet(x => x.DefaultTagOpenHandler)
            .Returns(_defaultTagOpenHandler.Object);
        // Setup set to do nothing in case there is a test case where this property is set
        mobileProcessState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());
        mobileProcessState.SetupGet(x => x.HyphenationFallbackLanguage).Returns("pl");
        mobileProcessState.Setup(x => x.HtmlAndHeadContent).Returns(new StringBuilder());
        // An empty OPF language list must also lead to the fallback "pl" rather than a missing
        // attribute.
        _epubContainer.Setup(x => x.OpfLanguages).Returns(new List<string>());

        // Act
        var parser = CreateHtmlParser();
        parser.Init("<html></html>");
        var chunk = parser.ParseNext();
        mobileProcessState.Object.HandleHtmlTagOpen(chunk, _emptyProcessorArgs);

        // Assert
        Assert.AreEqual("<html lang='pl' xml:lang='pl'>",
            mobileProcessState.Object.HtmlAndHeadContent.ToString());
    }

    /// <summary>
    /// The null is cast to `IProcessState` so the extension method resolves. Calling an extension
    /// method on null still runs it, so the null check has to happen inside the method.
    /// </summary>
    [Test]
    public void HandleDefaultTagOpen_ProcessStateIsNull_ThrowsArgumentNullException()
    {
        // Assert and Act
        Assert.Throws<ArgumentNullException>(() =>
        {
            ((IProcessState)null!).HandleDefaultTagOpen(_emptyChunk, _emptyProcessorArgs);
        });
    }
    
    [Test]
    public void HandleDefaultTagOpen_HtmlChunkIsNull_ThrowsArgumentNullException()
    {
        // Assert and Act
        Assert.Throws<ArgumentNullException>(() =>
        {
            // A Moq mock with no setups stands in for the state; only the null chunk should cause
            // the throw.
            new Mock<IMobileProcessState>().Object.HandleDefaultTagOpen(null!, _emptyProcessorArgs);
        });
    }
    
    [Test]
    public void HandleDefaultTagOpen_ProcessorArgsAreNull_ThrowsArgumentNullException()
    {
        // Assert and Act
        Assert.Throws<ArgumentNullException>(() =>
        {
            // Same as the previous test, but the null is the processor-args argument.
            new Mock<IMobileProcessState>().Object.HandleDefaultTagOpen(_emptyChunk, null!);
        });
    }
    
    /// <summary>
    /// The parameter is typed `IProcessState`, but the method needs the mobile variant. Any other
    /// implementation is rejected with `ArgumentOutOfRangeException` rather than a cast error.
    /// </summary>
    [Test]
    public void HandleDefaultTagOpen_ProcessStateIsNotOfTypeMobileProcessState_ThrowsArgumentOutOfRangeException()
    {
        // Assert and Act
        Assert.Throws<ArgumentOutOfRangeException>(() =>
        {
            new Mock<IProcessState>().Object.HandleDefaultTagOpen(_emptyChunk, _emptyProcessorArgs);
        });
    }

    /// <summary>
    /// For a normal open tag outside the body, `InBodyContent` is read exactly once and the body
    /// tag list is never touched.
    /// </summary>
    [Test]
    public void HandleDefaultTagOpen_RegularTagNotInsideBodyContent_TagNotAdded()
    {
        // Arrange
        var mobileProcessState = new Mock<IMobileProcessState>();
        // The handler assigns `ChunkEndFileOffset` on every call, so the setter is set up in each
        // test of `HandleDefaultTagOpen`.
        mobileProcessState.SetupSet(x => x.ChunkEndFileOffset = It.IsAny<int>());
        mobileProcessState.Setup(x => x.InBodyContent).Returns(false);
        
        var parser = CreateHtmlParser();
        parser.Init("<title>");
        var chunk = parser.ParseNext();

        // Act
        mobileProcessState.Object.HandleDefaultTagOpen(chunk, _emptyProcessorArgs);

        // Assert
        Assert.Multiple(() =>
        {
            mobileProcessState.Verify(x => x.InBodyContent, Times.Once());
            mobileProcessState.Verify(x => x.TagsOpenedInBody, Times.Never());
        });
    }
    
    /// <summary>
    /// A self-closing tag never reaches the body check: `InBodyContent` is not read at all.
    /// </summary>
    [Test]
    public void HandleDefaultTagOpen_InstantCloseTagNotInsideBodyContent_TagNotAdded()
    {
        // Arrange
        var mobileProcessState = new Mock<IMobileProcessState>();
        mobileProcessState.SetupSet(x => x.ChunkEndFileOffset = It.IsAny<int>());
        mobileProcessState.Setup(x => x.InBodyContent).Returns(false);
        
        var parser = CreateHtmlParser();
        parser.Init("<title/>");
        var chunk = parser.ParseNext();

        // Act
        mobileProcessState.Object.HandleDefaultTagOpen(chunk, _emptyProcessorArgs);

        // Assert
        Assert.Multiple(() =>
        {
            mobileProcessState.Verify(x => x.InBodyContent, Times.Never());
            mobileProcessState.Verify(x => x.TagsOpenedInBody, Times.Never());
        });
    }

    /// <summary>
    /// Each entry records a tag opened in the body as a pair of tag name and raw tag text, here
    /// ("table", "&lt;table&gt;").
    /// </summary>
    [Test]
    public void HandleDefaultTagOpen_RegularTagInsideBodyContent_TagAdded()
    {
        // Arrange
        var tagsOpenedInBody = new List<(string, string)>();
        
        var mobileProcessState = new Mock<IMobileProcessState>();
        mobileProcessState.SetupSet(x => x.ChunkEndFileOffset = It.IsAny<int>());
        mobileProcessState.Setup(x => x.InBodyContent).Returns(true);
        // The handler adds to this local list through the property, so the asserts can inspect it
        // directly.
        mobileProcessState.Setup(x => x.TagsOpenedInBody).Returns(tagsOpenedInBody);
        
        var parser = CreateHtmlParser();
        parser.Init("<table>");
        var chunk = parser.ParseNext();

        // Act
        mobileProcessState.Object.HandleDefaultTagOpen(chunk, _emptyProcessorArgs);

        // Assert
        Assert.Multiple(() =>
        {
            mobileProcessState.Verify(x => x.InBodyContent, Times.Once());
            mobileProcessState.Verify(x => x.TagsOpenedInBody, Times.Once());
            Assert.AreEqual(1, tagsOpenedInBody.Count);
            Assert.AreEqual("table", tagsOpenedInBody.First().Item1);
            Assert.AreEqual("<table>", tagsOpenedInBody.First().Item2);
        });
    }
    
    /// <summary>
    /// `&lt;table/&gt;` closes itself, so the body check is skipped. The `false` returned by
    /// `InBodyContent` is never consulted, as the `Times.Never` checks confirm.
    /// </summary>
    [Test]
    public void HandleDefaultTagOpen_InstantCloseTagInsideBodyContent_TagNotAdded()
    {
        // Arrange
        var mobileProcessState = new Mock<IMobileProcessState>();
        mobileProcessState.SetupSet(x => x.ChunkEndFileOffset = It.IsAny<int>());
        mobileProcessState.Setup(x => x.InBodyContent).Returns(false);
        
        var parser = CreateHtmlParser();
        parser.Init("<table/>");
        var chunk = parser.ParseNext();

        // Act
        mobileProcessState.Object.HandleDefaultTagOpen(chunk, _emptyProcessorArgs);

        // Assert
        Assert.Multiple(() =>
        {
            mobileProcessState.Verify(x => x.InBodyContent, Times.Never());
            mobileProcessState.Verify(x => x.TagsOpenedInBody, Times.Never());
        });
    }

    /// <summary>
    /// Without an `id` attribute the handler must not read `ChunkAnchors` at all.
    /// </summary>
    [Test]
    public void HandleDefaultTagOpen_NoIdAttr_ChunkAnchorNotAdded()
    {
        // Arrange
        var mobileProcessState = new Mock<IMobileProcessState>();
        mobileProcessState.SetupSet(x => x.ChunkEndFileOffset = It.IsAny<int>());
        mobileProcessState.Setup(x => x.InBodyContent).Returns(false);
        
        var parser = CreateHtmlParser();
        parser.Init("<table>");
        var chunk = parser.ParseNext();
        
        // Act
        mobileProcessState.Object.HandleDefaultTagOpen(chunk, _emptyProcessorArgs);
        
        // Assert
        mobileProcessState.Verify(x => x.ChunkAnchors, Times.Never());
    }
    
    /// <summary>
    /// An `id` attribute value is added to `ChunkAnchors`. The property is read once and the set
    /// ends up holding "myid".
    /// </summary>
    [Test]
    public void HandleDefaultTagOpen_IdAttr_ChunkAnchorAdded()
    {
        // Arrange
        var chunkAnchors = new HashSet<string>();
        
        var mobileProcessState = new Mock<IMobileProcessState>();
        mobileProcessState.SetupSet(x => x.ChunkEndFileOffset = It.IsAny<int>());
        mobileProcessState.Setup(x => x.InBodyContent).Returns(false);
        mobileProcessState.Setup(x => x.ChunkAnchors).Returns(chunkAnchors);
        
        var parser = CreateHtmlParser();
        parser.Init("<table id='myid'>");
        var chunk = parser.ParseNext();
        
        // Act
        mobileProcessState.Object.HandleDefaultTagOpen(chunk, _emptyProcessorArgs);

        // Assert
        Assert.Multiple(() =>
        {
            mobileProcessState.Verify(x => x.ChunkAnchors, Times.Once());
            Assert.AreEqual(1, chunkAnchors.Count);
            Assert.AreEqual("myid", chunkAnchors.First());
        });
    }

    /// <summary>
    /// The offset should become the end of the parsed chunk in the input. "&lt;table&gt;" is 1 + 5
    /// + 1 = 7 characters, so the expected value is 7.
    /// </summary>
    [Test]
    public void HandleDefaultTagOpen_HtmlContent_ChunkFileOffsetUpdated()
    {
        // Arrange
        var mobileProcessState = new Mock<IMobileProcessState>();
        mobileProcessState.SetupSet(x => x.ChunkEndFileOffset = It.IsAny<int>());
        mobileProcessState.Setup(x => x.InBodyContent).Returns(false);

        var parser = CreateHtmlParser();
        parser.Init("<table>");
        var chunk = parser.ParseNext();

        // Act
        mobileProcessState.Object.HandleDefaultTagOpen(chunk, _emptyProcessorArgs);

        // Assert
        mobileProcessState.VerifySet(x => x.ChunkEndFileOffset = 7);
    }
    
    /// <summary>
    /// The close-tag handler applies the same argument checks as the open-tag handler, starting
    /// with a null state.
    /// </summary>
    [Test]
    public void HandleDefaultTagClose_ProcessStateIsNull_ThrowsArgumentNullException()
    {
        // Assert and Act
        Assert.Throws<ArgumentNullException>(() =>
        {
            ((IProcessState)null!).HandleDefaultTagClose(_emptyChunk, _emptyProcessorArgs);
        });
    }
    
    [Test]
    public void HandleDefaultTagClose_HtmlChunkIsNull_ThrowsArgumentNullException()
    {
        // Assert and Act
        Assert.Throws<ArgumentNullException>(() =>
        {
            // A null chunk must be rejected by the close-tag handler too.
            new Mock<IMobileProcessState>().Object.HandleDefaultTagClose(null!, _emptyProcessorArgs);
        });
    }
    
    [Test]
    public void HandleDefaultTagClose_ProcessorArgsAreNull_ThrowsArgumentNullException()
    {
        // Assert and Act
        Assert.Throws<ArgumentNullException>(() =>
        {
            // Null processor args are rejected here as well.
            new Mock<IMobileProcessState>().Object.HandleDefaultTagClose(_emptyChunk, null!);
        });
    }
    
    [Test]
    public void HandleDefaultTagClose_ProcessStateIsNotOfTypeMobileProcessState_ThrowsArgumentOutOfRangeException()
    {
        // Assert and Act
        Assert.Throws<ArgumentOutOfRangeException>(() =>
        {
            // A state that is only `IProcessState` must again give `ArgumentOutOfRangeException`.
            new Mock<IProcessState>().Object.HandleDefaultTagClose(_emptyChunk, _emptyProcessorArgs);
        });
    }
}
