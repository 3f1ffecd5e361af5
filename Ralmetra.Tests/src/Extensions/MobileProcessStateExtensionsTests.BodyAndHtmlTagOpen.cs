/*
 * Tests for two mobile process-state extension methods that rewrite opening tags.
 * HandleBodyTagOpen copies `<body>` into BodyTag. HandleHtmlTagOpen normalizes the language of
 * `<html>` into HtmlAndHeadContent. Each test builds a strict Moq mock, parses a short HTML string
 * with CreateHtmlParser, passes the first chunk to the method and reads back the StringBuilder the
 * mock returns. Because the mock is strict, any member the method touches without a setup throws,
 * so each setup block lists exactly the state the method reads or writes. Returns(new
 * StringBuilder()) evaluates once, so every call sees the same builder, and the assertion reads
 * whatever the method appended to it.
 */
using System.Text;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Extensions;
using Majestic12;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Extensions;

public partial class MobileProcessStateExtensionsTests
{
    #region HandleBodyTagOpen

    /// <summary>
    /// With a bare `&lt;body&gt;`, the tag is copied to BodyTag unchanged.
    /// </summary>
    [Test]
    public void HandleBodyTagOpen_NoAdditionalAttributes_OutputNotChanging()
    {
        // Given
        var processState = new Mock<IMobileProcessState>(MockBehavior.Strict);
        // These setters accept any value because the test checks only the BodyTag text. They must
        // still exist, or the strict mock throws when HandleBodyTagOpen assigns the chunk offset,
        // body flag, opened-tag list and raw-copy flag.
        processState.SetupSet(x => x.ChunkStartFileOffset = It.IsAny<int>());
        processState.SetupSet(x => x.InBodyContent = It.IsAny<bool>());
        processState.SetupSet(x => x.TagsOpenedInBody = It.IsAny<List<(string, string)>>());
        processState.Setup(x => x.BodyTag).Returns(new StringBuilder());
        processState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());

        var parser = CreateHtmlParser();
        // ParseNext yields only the first chunk, the `<body>` opening tag. The paragraph and
        // closing tag are never parsed and only keep the input well formed.
        parser.Init("<body><p>Lorem ipsum</p></body>");
        var chunk = parser.ParseNext();

        // When
        processState.Object.HandleBodyTagOpen(chunk, _emptyProcessorArgs);

        // Then
        Assert.AreEqual("<body>", processState.Object.BodyTag.ToString());
    }

    /// <summary>
    /// An attribute unrelated to language, here id, is kept verbatim, including its single-quote
    /// style.
    /// </summary>
    [Test]
    public void HandleBodyTagOpen_AdditionalAttributesDifferentThanLang_OutputNotChanging()
    {
        // Given
        var processState = new Mock<IMobileProcessState>(MockBehavior.Strict);
        processState.SetupSet(x => x.ChunkStartFileOffset = It.IsAny<int>());
        processState.SetupSet(x => x.InBodyContent = It.IsAny<bool>());
        processState.SetupSet(x => x.TagsOpenedInBody = It.IsAny<List<(string, string)>>());
        processState.Setup(x => x.BodyTag).Returns(new StringBuilder());
        processState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());

        var parser = CreateHtmlParser();
        // The attribute is written with single quotes, and the expected output must match that
        // quoting exactly.
        parser.Init("<body id='test'><p>Lorem ipsum</p></body>");
        var chunk = parser.ParseNext();

        // When
        processState.Object.HandleBodyTagOpen(chunk, _emptyProcessorArgs);

        // Then
        Assert.AreEqual("<body id='test'>", processState.Object.BodyTag.ToString());
    }

    /// <summary>
    /// Language attributes on body are dropped while others stay. For example, `&lt;body id='test'
    /// lang='pl' xml:lang='pl'&gt;` becomes `&lt;body id='test'&gt;`, and both lang and xml:lang
    /// are removed.
    /// </summary>
    [Test]
    public void HandleBodyTagOpen_AdditionalLangAttributes_AttributesRemoved()
    {
        // Given
        var processState = new Mock<IMobileProcessState>(MockBehavior.Strict);
        processState.SetupSet(x => x.ChunkStartFileOffset = It.IsAny<int>());
        processState.SetupSet(x => x.InBodyContent = It.IsAny<bool>());
        processState.SetupSet(x => x.TagsOpenedInBody = It.IsAny<List<(string, string)>>());
        processState.Setup(x => x.BodyTag).Returns(new StringBuilder());
        processState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());

        var parser = CreateHtmlParser();
        parser.Init("<body id='test' lang='pl' xml:lang='pl'><p>Lorem ipsum</p></body>");
        var chunk = parser.ParseNext();

        // When
        processState.Object.HandleBodyTagOpen(chunk, _emptyProcessorArgs);

        // Then
        Assert.AreEqual("<body id='test'>", processState.Object.BodyTag.ToString());
    }

    #endregion
    #region HandleHtmlTagOpen

    /// <summary>
    /// The method is called with static syntax so that null can be passed as the extension
    /// receiver.
    /// </summary>
    [Test]
    public void HandleHtmlTagOpen_ProcessStateIsNull_ThrowsArgumentNullException()
    {
        // Given
        Assert.Throws<ArgumentNullException>(() =>
            MobileProcessStateExtensions.HandleHtmlTagOpen(null, _emptyChunk, _emptyProcessorArgs));
    }

    /// <summary>
    /// A default loose mock returns defaults instead of throwing, so the null chunk is what must
    /// raise ArgumentNullException.
    /// </summary>
    [Test]
    public void HandleHtmlTagOpen_HtmlChunkIsNull_ThrowsArgumentNullException()
    {
        // Given
        var processState = new Mock<IMobileProcessState>();
        
        // Passing null for the chunk must raise ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() =>
            MobileProcessStateExtensions.HandleHtmlTagOpen(processState.Object, null, _emptyProcessorArgs));
    }

    /// <summary>
    /// Passing null for the processor arguments must raise ArgumentNullException.
    /// </summary>
    [Test]
    public void HandleHtmlTagOpen_ProcessorArgsAreNull_ThrowsArgumentNullException()
    {
        // Given
        var processState = new Mock<IMobileProcessState>();
        
        Assert.Throws<ArgumentNullException>(() =>
            MobileProcessStateExtensions.HandleHtmlTagOpen(processState.Object, _emptyChunk, null));
    }

    /// <summary>
    /// The method accepts any IProcessState. A state that is not an IMobileProcessState is rejected
    /// with ArgumentOutOfRangeException rather than ArgumentNullException.
    /// </summary>
    [Test]
    public void HandleHtmlTagOpen_ProcessStateIsNotOfTypeMobileProcessState_ThrowsArgumentOutOfRangeException()
    {
        // Given
        var processState = new Mock<IProcessState>();
        
        Assert.Throws<ArgumentOutOfRangeException>(() =>
            processState.Object.HandleHtmlTagOpen(_emptyChunk, _emptyProcessorArgs));
    }

    /// <summary>
    /// A bare 'en' becomes 'en-gb', and the output carries both lang and xml:lang even though the
    /// input had only lang.
    /// </summary>
    [Test]
    public void HandleHtmlTagOpen_EnLanguageInLangAttribute_NormalizedLanguageToEnGb()
    {
        // Given
        var processState = new Mock<IMobileProcessState>(MockBehavior.Strict);
        // HandleHtmlTagOpen reads DefaultTagOpenHandler, so the strict mock needs this getter.
        // HyphenationFallbackLanguage is set to 'pl' but does not show in the output here, because
        // 'en' has its own mapping.
        processState.SetupGet(x => x.DefaultTagOpenHandler).Returns(_defaultTagOpenHandler.Object);
        processState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());
        processState.SetupGet(x => x.HyphenationFallbackLanguage).Returns("pl");
        processState.Setup(x => x.HtmlAndHeadContent).Returns(new StringBuilder());

        var parser = CreateHtmlParser();
        // ParseNext returns the `<html>` opening tag, which is the only chunk the method sees.
        parser.Init("<html lang='en'></html>");
        var chunk = parser.ParseNext();

        // When
        processState.Object.HandleHtmlTagOpen(chunk, _emptyProcessorArgs);

        // Then
        Assert.AreEqual("<html lang='en-gb' xml:lang='en-gb'>", processState.Object.HtmlAndHeadContent.ToString());
    }

    /// <summary>
    /// The same 'en' to 'en-gb' mapping applies when the language comes from xml:lang alone, and
    /// both attributes are still written.
    /// </summary>
    [Test]
    public void HandleHtmlTagOpen_EnLanguageInXmlLangAttribute_NormalizedLanguageToEnGb()
    {
        // Given
        var processState = new Mock<IMobileProcessState>(MockBehavior.Strict);
        processState.SetupGet(x => x.DefaultTagOpenHandler).Returns(_defaultTagOpenHandler.Object);
        processState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());
        processState.SetupGet(x => x.HyphenationFallbackLanguage).Returns("pl");
        processState.Setup(x => x.HtmlAndHeadContent).Returns(new StringBuilder());

        var parser = CreateHtmlParser();
        parser.Init("<html xml:lang='en'></html>");
        var chunk = parser.ParseNext();

        // When
        processState.Object.HandleHtmlTagOpen(chunk, _emptyProcessorArgs);

        // Then
        Assert.AreEqual("<html lang='en-gb' xml:lang='en-gb'>", processState.Object.HtmlAndHeadContent.ToString());
    }

    /// <summary>
    /// Each listed language is kept but lowercased. For example, 'EN-US' yields lang='en-us'
    /// xml:lang='en-us', so matching ignores case and output is always lower case.
    /// </summary>
    [TestCase("de")]
    [TestCase("en-gb")]
    [TestCase("en-us")]
    [TestCase("pl")]
    [TestCase("DE")]
    [TestCase("EN-GB")]
    [TestCase("EN-US")]
    [TestCase("PL")]
    public void HandleHtmlTagOpen_HyphenopolyLanguageInLangAttribute_AttributesAreReset(string lang)
    {
        // Given
        var processState = new Mock<IMobileProcessState>(MockBehavior.Strict);
        processState.SetupGet(x => x.DefaultTagOpenHandler).Returns(_defaultTagOpenHandler.Object);
        processState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());
        processState.SetupGet(x => x.HyphenationFallbackLanguage).Returns("pl");
        processState.Setup(x => x.HtmlAndHeadContent).Returns(new StringBuilder());

        var parser = CreateHtmlParser();
        // The language is set through lang here and through xml:lang in the next test, so both
        // sources are covered.
        parser.Init($"<html lang='{lang}'></html>");
        var chunk = parser.ParseNext();

        // When
        processState.Object.HandleHtmlTagOpen(chunk, _emptyProcessorArgs);

        // Then
        Assert.AreEqual($"<html lang='{lang.ToLowerInvariant()}' xml:lang='{lang.ToLowerInvariant()}'>",
            processState.Object.HtmlAndHeadContent.ToString());
    }

    /// <summary>
    /// The case list mirrors the previous test, but the language arrives through xml:lang, and the
    /// output must still contain both attributes.
    /// </summary>
    [TestCase("de")]
    [TestCase("en-gb")]
    [TestCase("en-us")]
    [TestCase("pl")]
    [TestCase("DE")]
    [TestCase("EN-GB")]
    [TestCase("EN-US")]
    [TestCase("PL")]
    public void HandleHtmlTagOpen_HyphenopolyLanguageInXmlLangAttribute_AttributesAreReset(string lang)
    {
        // Given
        var processState = new Mock<IMobileProcessState>(MockBehavior.Strict);
        processState.SetupGet(x => x.DefaultTagOpenHandler).Returns(_defaultTagOpenHandler.Object);
        processState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());
        processState.SetupGet(x => x.HyphenationFallbackLanguage).Returns("pl");
        processState.Setup(x => x.HtmlAndHeadContent).Returns(new StringBuilder());

        var parser = CreateHtmlParser();
        parser.Init($"<html xml:lang='{lang}'></html>");
        var chunk = parser.ParseNext();

        // When
        processState.Object.HandleHtmlTagOpen(chunk, _emptyProcessorArgs);

        // Then
        Assert.AreEqual($"<html lang='{lang.ToLowerInvariant()}' xml:lang='{lang.ToLowerInvariant()}'>",
            processState.Object.HtmlAndHeadContent.ToString());
    }

    /// <summary>
    /// A regional variant whose base language is supported is cut to the base. For example, 'PL-PL'
    /// is lowercased and stripped to 'pl'. Variants that are themselves listed, such as 'en-gb',
    /// stay whole.
    /// </summary>
    [TestCase("pl-pl", "pl")]
    [TestCase("PL-PL", "pl")]
    [TestCase("de-de", "de")]
    [TestCase("DE-DE", "de")]
    public void HandleHtmlTagOpen_HyphenopolySupportedLanguageWithDifferentSuffix_AttributesAreNormalized(string lang,
        string expectedLang)
    {
        // Given
        var processState = new Mock<IMobileProcessState>(MockBehavior.Strict);
        processState.SetupGet(x => x.DefaultTagOpenHandler).Returns(_defaultTagOpenHandler.Object);
        processState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());
        processState.SetupGet(x => x.HyphenationFallbackLanguage).Returns("pl");
        processState.Setup(x => x.HtmlAndHeadContent).Returns(new StringBuilder());

        var parser = CreateHtmlParser();
        parser.Init($"<html lang='{lang}'></html>");
        var chunk = parser.ParseNext();

        // When
        processState.Object.HandleHtmlTagOpen(chunk, _emptyProcessorArgs);

        // Then
        Assert.AreEqual($"<html lang='{expectedLang}' xml:lang='{expectedLang}'>",
            processState.Object.HtmlAndHeadContent.ToString());
    }

    /// <summary>
    /// An unlisted language such as 'fr' is replaced by HyphenationFallbackLanguage, so 'pl'
    /// appears in both attributes.
    /// </summary>
    [Test]
    public void HandleHtmlTagOpen_NotSupportedLanguageInLangAttribute_FallbackLanguageIsUsed()
    {
        // Given
        var processState = new Mock<IMobileProcessState>(MockBehavior.Strict);
        processState.SetupGet(x => x.DefaultTagOpenHandler).Returns(_defaultTagOpenHandler.Object);
        processState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());
        processState.SetupGet(x => x.HyphenationFallbackLanguage).Returns("pl");
        processState.Setup(x => x.HtmlAndHeadContent).Returns(new StringBuilder());
        // The container reports no package languages, so none of them can stand in for 'fr', and
        // the result must come from the fallback. This setup is on the shared container mock, not
        // on the strict state mock.
        _epubContainer.Setup(x => x.OpfLanguages).Returns(new List<string>());


        var parser = CreateHtmlParser();
        parser.Init("<html lang='fr'></html>");
        var chunk = parser.ParseNext();

        // When
        processState.Object.HandleHtmlTagOpen(chunk, _emptyProcessorArgs);

        // Then
        Assert.AreEqual($"<html lang='pl' xml:lang='pl'>",
            processState.Object.HtmlAndHeadContent.ToString());
    }

    #endregion
}
