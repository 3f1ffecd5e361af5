/*
 * Tests the extension methods that react to a closing body or head tag and the guard checks of
 * StoreChunkBuilder. Each test mocks IMobileProcessState with Moq, and its getters hand back real
 * StringBuilder or List instances, so the test can read whatever the extension wrote through them.
 * A parser built by CreateHtmlParser turns a literal closing tag into the chunk passed in. The
 * head tests vary IsDroid on the shared _platformInfo mock and UseHyphenation, then compare the
 * whole head markup. The guard tests pair each null or wrong-typed argument with the exception it
 * must raise.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common;
using Majestic12;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Extensions;

public partial class MobileProcessStateExtensionsTests
{
    #region Handle Body Tag Close

    /// <summary>
    /// With TotalFilePositionCount at zero, the method is expected to append one placeholder
    /// paragraph holding a single w element with fp 0 and a non-breaking space. It must also add
    /// exactly one chunk builder.
    /// </summary>
    [Test]
    public void HandleBodyTagClose_TotalFilePositionIsZero_AlterBodyContentCreateChunk()
    {
        // The mock returns this same instance on every read of BodyContent, so text the method
        // appends through the property lands here and can be checked after the call.
        var bodyContent = new StringBuilder("");
        // A real list stands in for ChunkBuilders so the test can count what was added; each entry
        // pairs a builder with its index in the list.
        var chunkBuilders = new List<(ProcessedChapterChunk.Builder builder, int indexInBuilders)>();
        var mobileProcessState = new Mock<IMobileProcessState>();
        mobileProcessState.Setup(x => x.BodyContent).Returns(bodyContent);
        mobileProcessState.Setup(x => x.TotalFilePositionCount).Returns(0);
        mobileProcessState.Setup(x => x.ChunkBuilders).Returns(chunkBuilders);
        // A fresh empty anchor set means the new chunk starts with no anchors.
        mobileProcessState.Setup(x => x.ChunkAnchors).Returns(new HashSet<string>());
        // All offsets and counts start at zero, which is why the fp attribute expected below is 0.
        mobileProcessState.Setup(x => x.ChunkStartFileOffset).Returns(0);
        mobileProcessState.Setup(x => x.ChunkEndFileOffset).Returns(0);
        mobileProcessState.Setup(x => x.ChunkStartFileOffsetIndex).Returns(0);
        mobileProcessState.Setup(x => x.ChunkFilePositionCount).Returns(0);

        // These setters accept any value and nothing below verifies them; they only name the
        // properties the method may assign.
        mobileProcessState.SetupSet(x => x.ChapterWordCount = It.IsAny<int>());
        mobileProcessState.SetupSet(x => x.ChunkFilePositionCount = It.IsAny<int>());
        // A second setup for the same getter; Moq uses the latest one, and both return 0, so the
        // result is unchanged.
        mobileProcessState.SetupGet(x => x.ChunkFilePositionCount).Returns(0);
        mobileProcessState.SetupSet(x => x.ChunkStartFileOffset = It.IsAny<int>());
        mobileProcessState.SetupSet(x => x.InBodyContent = It.IsAny<bool>());
        mobileProcessState.SetupSet(x => x.TagsOpenedInBody = It.IsAny<List<(string tagName, string originalTagName)>>());

        // ParseNext yields the first chunk of the input, here the closing body tag; the
        // null-forgiving operator relies on the input not being empty.
        var htmlParser = CreateHtmlParser();
        htmlParser.Init("</body>");
        var c = htmlParser.ParseNext()!;
        //Act
        mobileProcessState.Object.HandleBodyTagClose(c, _emptyProcessorArgs);

        //Assert
        Assert.Multiple(() =>
        {
            // The placeholder is the only content, since BodyContent started empty.
            Assert.AreEqual("<p><w fp='0'>&nbsp;</w></p>", bodyContent.ToString());
            Assert.AreEqual(1, chunkBuilders.Count);
            // The ChunkBuilders getter must be read exactly once, so a second read inside the
            // method would fail this check.
            mobileProcessState.Verify(x => x.ChunkBuilders, Times.Once);
        });
    }

    #endregion

    #region Handle Head Tag Close

    /// <summary>
    /// A null receiver still reaches the method because an extension call is a static call, so the
    /// method itself must reject it.
    /// </summary>
    [Test]
    public void HandleHeadTagClose_ProcessStateIsNull_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() =>
            ((IProcessState)null!).HandleHeadTagClose(_emptyChunk, _emptyProcessorArgs));
    }

    /// <summary>
    /// Any mock of IMobileProcessState passes the state checks, so only the null chunk can cause
    /// the exception.
    /// </summary>
    [Test]
    public void HandleHeadTagClose_HtmlChunkIsNull_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() =>
            new Mock<IMobileProcessState>().Object.HandleHeadTagClose(null!, _emptyProcessorArgs));
    }

    /// <summary>
    /// Same as above, with the processor arguments as the only null input.
    /// </summary>
    [Test]
    public void HandleHeadTagClose_ProcessorArgsAreNull_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() =>
            new Mock<IMobileProcessState>().Object.HandleHeadTagClose(_emptyChunk, null!));
    }

    /// <summary>
    /// A plain IProcessState mock is not an IMobileProcessState, so the method rejects it by
    /// runtime type with ArgumentOutOfRangeException rather than a null error.
    /// </summary>
    [Test]
    public void HandleHeadTagClose_ProcessStateIsNotOfTypeMobileProcessState_ThrowsArgumentOutOfRangeException()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() =>
            new Mock<IProcessState>().Object.HandleHeadTagClose(_emptyChunk, _emptyProcessorArgs));
    }

    /// <summary>
    /// On Android with hyphenation, every resource is a bare relative file name. A hyphenation
    /// config script is added whose default language and extra required entry both come from
    /// HyphenationFallbackLanguage ("pl"), followed by its data and loader scripts, and the closing
    /// style sets hyphens to auto before the head end tag.
    /// </summary>
    [Test]
    public void HandleHeadTagClose_DroidWithHyphenation_AppendsHeaderResources()
    {
        var htmlAndHeadContent = new StringBuilder();
        var mobileProcessState = new Mock<IMobileProcessState>();
        // _platformInfo is shared by the class, so each head test sets IsDroid itself rather than
        // relying on an earlier test's value.
        _platformInfo.Setup(x => x.IsDroid).Returns(true);
        mobileProcessState.Setup(x => x.HtmlAndHeadContent).Returns(htmlAndHeadContent);
        mobileProcessState.Setup(x => x.UseHyphenation).Returns(true);
        // "pl" appears twice in the expected output: once in the require list after the fixed
        // languages and once as defaultLanguage.
        mobileProcessState.Setup(x => x.HyphenationFallbackLanguage).Returns("pl");

        // The method may clear or set these flags when it leaves the head; their values are not
        // checked here.
        mobileProcessState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());
        mobileProcessState.SetupSet(x => x.InHtmlAndHeadTags = It.IsAny<bool>());

        // The closing head tag is the chunk being handled; the expected output ends with its
        // markup after the injected resources.
        var htmlParser = CreateHtmlParser();
        htmlParser.Init("</head>");
        var chunk = htmlParser.ParseNext()!;
        //Act
        mobileProcessState.Object.HandleHeadTagClose(chunk, _emptyProcessorArgs);

        //Asserts
        Assert.AreEqual(
            "<meta name='viewport' content='initial-scale=1, user-scalable=no, width=device-width' /><link rel='stylesheet' type='text/css' href='RalmetraViewer.css' /><script type='text/javascript' src='rangy-core.js'></script><script type='text/javascript' src='rangy-classapplier.js'></script><script type='text/javascript' src='rangy-highlighter.js'></script><script type='text/javascript' src='request-frame.js'></script><script type='text/javascript' src='RalmetraViewer.js'></script><script>var Hyphenopoly={require:{\"de\":\"FORCEHYPHENOPOLY\",\"en-gb\":\"FORCEHYPHENOPOLY\",\"en-us\":\"FORCEHYPHENOPOLY\",\"pl\":\"FORCEHYPHENOPOLY\",},setup:{defaultLanguage:\"pl\",timeout:5000,selectors:{\".__RalmetraContainer\":{}}}};</script><script type='text/javascript' src='Hyphenopoly_Data.js'></script><script type='text/javascript' src='Hyphenopoly_Loader.js'></script><style type='text/css' id='__RalmetraTheme'></style><style type='text/css' id='__RalmetraTextAlignment'></style><style type='text/css'>*, body {-webkit-hyphens: auto !important; hyphens: auto !important;}</style></head>",
            htmlAndHeadContent.ToString());
    }

    [Test]
    public void HandleHeadTagClose_IosWithHyphenation_AppendsHeaderResources()
    {
        var htmlAndHeadContent = new StringBuilder();
        var mobileProcessState = new Mock<IMobileProcessState>();
        _platformInfo.Setup(x => x.IsDroid).Returns(false);
        mobileProcessState.Setup(x => x.HtmlAndHeadContent).Returns(htmlAndHeadContent);
        mobileProcessState.Setup(x => x.UseHyphenation).Returns(true);
        mobileProcessState.Setup(x => x.HyphenationFallbackLanguage).Returns("pl");

        mobileProcessState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());
        mobileProcessState.SetupSet(x => x.InHtmlAndHeadTags = It.IsAny<bool>());

        var htmlParser = CreateHtmlParser();
        htmlParser.Init("</head>");
        var chunk = htmlParser.ParseNext()!;
        //Act
        mobileProcessState.Object.HandleHeadTagClose(chunk, _emptyProcessorArgs);

        //Asserts
        Assert.AreEqual(
            "<meta name='viewport' content='initial-scale=1, user-scalable=no, width=device-width' /><link rel='stylesheet' type='text/css' href='viewer://RalmetraViewer.css' /><script type='text/javascript' src='viewer://rangy-core.js'></script><script type='text/javascript' src='viewer://rangy-classapplier.js'></script><script type='text/javascript' src='viewer://rangy-highlighter.js'></script><script type='text/javascript' src='viewer://request-frame.js'></script><script type='text/javascript' src='viewer://body-scroll-lock.js'></script><script type='text/javascript' src='viewer://RalmetraViewer.js'></script><script>var Hyphenopoly={require:{\"de\":\"FORCEHYPHENOPOLY\",\"en-gb\":\"FORCEHYPHENOPOLY\",\"en-us\":\"FORCEHYPHENOPOLY\",\"pl\":\"FORCEHYPHENOPOLY\",},setup:{defaultLanguage:\"pl\",timeout:5000,selectors:{\".__RalmetraContainer\":{}}}};</script><script type='text/javascript' src='viewer://Hyphenopoly_Data.js'></script><script type='text/javascript' src='viewer://Hyphenopoly_Loader.js'></script><style type='text/css' id='__RalmetraTheme'></style><style type='text/css' id='__RalmetraTextAlignment'></style><style type='text/css'>*, body {-webkit-hyphens: auto !important; hyphens: auto !important;}</style></head>",
            htmlAndHeadContent.ToString());
    }

    /// <summary>
    /// Without hyphenation, the config, data and loader scripts are all left out and the style sets
    /// hyphens to none. The fallback language is still supplied but does not appear in the output.
    /// </summary>
    [Test]
    public void HandleHeadTagClose_DroidWithoutHyphenation_AppendsHeaderResources()
    {
        var htmlAndHeadContent = new StringBuilder();
        var mobileProcessState = new Mock<IMobileProcessState>();
        _platformInfo.Setup(x => x.IsDroid).Returns(true);
        mobileProcessState.Setup(x => x.HtmlAndHeadContent).Returns(htmlAndHeadContent);
        mobileProcessState.Setup(x => x.UseHyphenation).Returns(false);
        mobileProcessState.Setup(x => x.HyphenationFallbackLanguage).Returns("pl");

        mobileProcessState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());
        mobileProcessState.SetupSet(x => x.InHtmlAndHeadTags = It.IsAny<bool>());

        var htmlParser = CreateHtmlParser();
        htmlParser.Init("</head>");
        var chunk = htmlParser.ParseNext()!;
        //Act
        mobileProcessState.Object.HandleHeadTagClose(chunk, _emptyProcessorArgs);

        //Asserts
        Assert.AreEqual(
            "<meta name='viewport' content='initial-scale=1, user-scalable=no, width=device-width' /><link rel='stylesheet' type='text/css' href='RalmetraViewer.css' /><script type='text/javascript' src='rangy-core.js'></script><script type='text/javascript' src='rangy-classapplier.js'></script><script type='text/javascript' src='rangy-highlighter.js'></script><script type='text/javascript' src='request-frame.js'></script><script type='text/javascript' src='RalmetraViewer.js'></script><style type='text/css' id='__RalmetraTheme'></style><style type='text/css' id='__RalmetraTextAlignment'></style><style type='text/css'>*, body {-webkit-hyphens: none !important; hyphens: none !important;}</style></head>",
            htmlAndHeadContent.ToString());
    }

    /// <summary>
    /// This combines the iOS prefix and extra scroll-lock script with the no-hyphenation tail,
    /// covering the fourth platform and setting pair.
    /// </summary>
    [Test]
    public void HandleHeadTagClose_IosWithoutHyphenation_AppendsHeaderResources()
    {
        var htmlAndHeadContent = new StringBuilder();
        var mobileProcessState = new Mock<IMobileProcessState>();
        _platformInfo.Setup(x => x.IsDroid).Returns(false);
        mobileProcessState.Setup(x => x.HtmlAndHeadContent).Returns(htmlAndHeadContent);
        mobileProcessState.Setup(x => x.UseHyphenation).Returns(false);
        mobileProcessState.Setup(x => x.HyphenationFallbackLanguage).Returns("pl");

        mobileProcessState.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());
        mobileProcessState.SetupSet(x => x.InHtmlAndHeadTags = It.IsAny<bool>());

        var htmlParser = CreateHtmlParser();
        htmlParser.Init("</head>");
        var chunk = htmlParser.ParseNext()!;
        //Act
        mobileProcessState.Object.HandleHeadTagClose(chunk, _emptyProcessorArgs);

        //Asserts
        Assert.AreEqual(
            "<meta name='viewport' content='initial-scale=1, user-scalable=no, width=device-width' /><link rel='stylesheet' type='text/css' href='viewer://RalmetraViewer.css' /><script type='text/javascript' src='viewer://rangy-core.js'></script><script type='text/javascript' src='viewer://rangy-classapplier.js'></script><script type='text/javascript' src='viewer://rangy-highlighter.js'></script><script type='text/javascript' src='viewer://request-frame.js'></script><script type='text/javascript' src='viewer://body-scroll-lock.js'></script><script type='text/javascript' src='viewer://RalmetraViewer.js'></script><style type='text/css' id='__RalmetraTheme'></style><style type='text/css' id='__RalmetraTextAlignment'></style><style type='text/css'>*, body {-webkit-hyphens: none !important; hyphens: none !important;}</style></head>",
            htmlAndHeadContent.ToString());
    }

    #endregion

    #region Store Chunk Builder

    /// <summary>
    /// StoreChunkBuilder is called here on a null IMobileProcessState and must throw
    /// ArgumentNullException.
    /// </summary>
    [Test]
    public void StoreChunkBuilder_ProcessStateIsNull_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() =>
            ((IMobileProcessState)null!).StoreChunkBuilder(_emptyChunk));
    }

    /// <summary>
    /// With a valid mock state, a null chunk alone must trigger the ArgumentNullException.
    /// </summary>
    [Test]
    public void StoreChunkBuilder_HtmlChunkIsNull_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() =>
            new Mock<IMobileProcessState>().Object.StoreChunkBuilder(null!));
    }

    #endregion
}
