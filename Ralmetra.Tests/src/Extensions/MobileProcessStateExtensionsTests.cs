/*
 * Unit tests for the static HandleATagOpen and HandleBodyTagOpen extension methods, driven by Moq
 * mocks of the process state and EPUB container and by single chunks read from a Majestic12
 * HTMLparser. SetUp rebuilds every mock before each test and hands the global IoC container a
 * fresh DryIoc adapter holding a mocked IPlatformInfo, so no registrations or recorded calls carry
 * over between tests. The tests first pin down argument validation, then, for each kind of href,
 * check which members of the process state and container the handler touches.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Majestic12;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Extensions;

[TestFixture]
public partial class MobileProcessStateExtensionsTests
{
    private Mock<IChapter> _chapter;
    private Mock<IEpubContainer> _epubContainer;
    private HTMLchunk _emptyChunk;
    private ProcessorArgs _emptyProcessorArgs;
    /// <summary>
    /// Built as Strict and never given a Setup, so invoking the delegate itself would throw a
    /// MockException; the tests only verify that the property returning it is read.
    /// </summary>
    private Mock<Func<IProcessState, HTMLchunk, ProcessorArgs, IMobileProcessState>> _defaultTagOpenHandler;
    private Mock<IPlatformInfo> _platformInfo;
    private IContainer _container;

    [SetUp]
    public void SetUp()
    {
        _chapter = new Mock<IChapter>();
        _epubContainer = new Mock<IEpubContainer>();
        // Used only in the argument-validation tests, where the content of the chunk plays no part
        // in the expected exception.
        _emptyChunk = new HTMLchunk(true);
        _emptyProcessorArgs = new ProcessorArgs(_chapter.Object, _epubContainer.Object);
        _defaultTagOpenHandler = new Mock<Func<IProcessState, HTMLchunk, ProcessorArgs, IMobileProcessState>>(MockBehavior.Strict);
        _platformInfo = new Mock<IPlatformInfo>();
        _container = new DryIocAdapter();
        _container.RegisterConstant(_platformInfo.Object);
        // Configured on every run because code under test may resolve IPlatformInfo through the
        // static IoC container instead of through its arguments.
        IoCContainer.ConfigureContainer(_container);
    }

    [Test]
    public void HandleATagOpen_ProcessStateIsNull_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() => MobileProcessStateExtensions.HandleATagOpen(null, _emptyChunk, _emptyProcessorArgs));
    }

    [Test]
    public void HandleATagOpen_HtmlChunkIsNull_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() => MobileProcessStateExtensions.HandleATagOpen(new Mock<IMobileProcessState>().Object, null, _emptyProcessorArgs));
    }

    [Test]
    public void HandleATagOpen_ProcessorArgsAreNull_ThrowsArgumentNullException()
    {
        // The null-forgiving operator lets the test pass null deliberately without a nullable
        // warning.
        Assert.Throws<ArgumentNullException>(() => MobileProcessStateExtensions.HandleATagOpen(new Mock<IMobileProcessState>().Object, _emptyChunk, null!));
    }

    [Test]
    public void HandleATagOpen_ProcessStateIsNotOfTypeMobileProcessState_ThrowsArgumentOutOfRangeException()
    {
        // A plain IProcessState mock does not implement IMobileProcessState, and the handler
        // rejects it with ArgumentOutOfRangeException rather than ArgumentNullException.
        Assert.Throws<ArgumentOutOfRangeException>(() => MobileProcessStateExtensions.HandleATagOpen(new Mock<IProcessState>().Object, _emptyChunk, _emptyProcessorArgs));
    }

    [Test]
    public void HandleATagOpen_HrefNotPresent_LinkedChaptersNotChanged()
    {
        var process = new Mock<IMobileProcessState>();
        process.SetupGet(x => x.DefaultTagOpenHandler).Returns(_defaultTagOpenHandler.Object);
        HTMLparser parser = CreateHtmlParser();
        // ParseNext returns only the opening tag chunk, which has no href, so the test checks that
        // the default handler property is read exactly once.
        parser.Init($"<a></a>");

        MobileProcessStateExtensions.HandleATagOpen(process.Object, parser.ParseNext(), _emptyProcessorArgs);

        process.Verify(x => x.DefaultTagOpenHandler, Times.Once);
    }

    /// <summary>
    /// Covers both schemes, each with a lower- and an upper-case first letter, which the handler
    /// must treat as external links.
    /// </summary>
    [TestCase("http://brokenlink../broken.html")]
    [TestCase("Http://brokenlink../broken.html")]
    [TestCase("https://brokenlink../broken.html")]
    [TestCase("Https://brokenlink../broken.html")]
    public void HandleATagOpen_HrefPresentChapterNotConsidered_LinkedChaptersNotChanged(string hrefValue)
    {
        var process = new Mock<IMobileProcessState>();
        var linkedChapters = new HashSet<IChapter>();
        process.SetupGet(x => x.DefaultTagOpenHandler).Returns(_defaultTagOpenHandler.Object);
        process.SetupGet(x => x.LinkedChapters).Returns(linkedChapters);
        _epubContainer.Setup(x => x.GetChapterByRelativePath(It.IsAny<IChapter>(), It.IsAny<string>())).Returns((IChapter)null);
        HTMLparser parser = CreateHtmlParser();
        parser.Init($"<a href='{hrefValue}'>Link</a>");

        MobileProcessStateExtensions.HandleATagOpen(process.Object, parser.ParseNext(), _emptyProcessorArgs);

        Assert.Multiple(() =>
        {
            process.Verify(x => x.DefaultTagOpenHandler, Times.Once);
            // For absolute links neither the linked-chapter set nor the container lookup may be
            // touched.
            process.Verify(x => x.LinkedChapters, Times.Never);
            _epubContainer.Verify(x => x.GetChapterByRelativePath(It.IsAny<IChapter>(), It.IsAny<string>()), Times.Never);
        });
    }

    /// <summary>
    /// A fragment and two relative paths, each of which is looked up in the container.
    /// </summary>
    [TestCase("#123")]
    [TestCase("./1.html")]
    [TestCase("../1.html")]
    public void HandleATagOpen_HrefPresentChapterNotFound_LinkedChaptersNotChanged(string hrefValue)
    {
        var process = new Mock<IMobileProcessState>();
        var linkedChapters = new HashSet<IChapter>();
        process.SetupGet(x => x.DefaultTagOpenHandler).Returns(_defaultTagOpenHandler.Object);
        process.SetupGet(x => x.LinkedChapters).Returns(linkedChapters);
        // The lookup yields null for every path, modelling a target chapter that does not exist.
        _epubContainer.Setup(x => x.GetChapterByRelativePath(It.IsAny<IChapter>(), It.IsAny<string>())).Returns((IChapter)null);
        HTMLparser parser = CreateHtmlParser();
        parser.Init($"<a href='{hrefValue}'>Link</a>");

        MobileProcessStateExtensions.HandleATagOpen(process.Object, parser.ParseNext(), _emptyProcessorArgs);

        Assert.Multiple(() =>
        {
            process.Verify(x => x.DefaultTagOpenHandler, Times.Once);
            // With no chapter found, LinkedChapters must stay unread even though the lookup ran
            // once.
            process.Verify(x => x.LinkedChapters, Times.Never);
            _epubContainer.Verify(x => x.GetChapterByRelativePath(It.IsAny<IChapter>(), It.IsAny<string>()), Times.Once);
        });
    }

    [Test]
    public void HandleATagOpen_HrefPresentChapterFound_LinkedChaptersUpdated()
    {
        var process = new Mock<IMobileProcessState>();
        var linkedChapters = new HashSet<IChapter>();
        Mock<IChapter> linkedChapter = new Mock<IChapter>();
        process.SetupGet(x => x.DefaultTagOpenHandler).Returns(_defaultTagOpenHandler.Object);
        process.SetupGet(x => x.LinkedChapters).Returns(linkedChapters);
        // Any chapter and path now resolve to the same mocked chapter, so exactly one entry is
        // expected in the set.
        _epubContainer.Setup(x => x.GetChapterByRelativePath(It.IsAny<IChapter>(), It.IsAny<string>())).Returns(linkedChapter.Object);
        HTMLparser parser = CreateHtmlParser();
        parser.Init($"<a href='#123'>Link</a>");

        MobileProcessStateExtensions.HandleATagOpen(process.Object, parser.ParseNext(), _emptyProcessorArgs);

        Assert.Multiple(() =>
        {
            process.Verify(x => x.DefaultTagOpenHandler, Times.Once);
            process.Verify(x => x.LinkedChapters, Times.Once);
            _epubContainer.Verify(x => x.GetChapterByRelativePath(It.IsAny<IChapter>(), It.IsAny<string>()), Times.Once);
            // The set is the real HashSet returned by the mocked property, so its count reflects
            // what the handler added to it.
            Assert.AreEqual(1, linkedChapters.Count);
        });
    }

    [Test]
    public void HandleATagOpen_HandleInstantlyClosedTag_ATagIsClosed()
    {
        var process = new Mock<IMobileProcessState>();
        var bodyContent = new StringBuilder();
        process.Setup(x => x.BodyContent).Returns(bodyContent);
        // The setter is set up so that the later VerifySet can confirm exactly one assignment of
        // false.
        process.SetupSet(x => x.RawCopyCurrentChunk = It.IsAny<bool>());
        process.SetupGet(x => x.DefaultTagOpenHandler).Returns(_defaultTagOpenHandler.Object);
        HTMLparser parser = CreateHtmlParser();
        // A self-closing anchor, which the handler must not copy raw.
        parser.Init($"<a id='#123' />");

        MobileProcessStateExtensions.HandleATagOpen(process.Object, parser.ParseNext(), _emptyProcessorArgs);

        Assert.Multiple(() =>
        {
            process.Verify(x => x.DefaultTagOpenHandler, Times.Once);
            process.VerifySet(x => x.RawCopyCurrentChunk = false, Times.Once);
            // The handler writes the tag as an explicit open and close pair into BodyContent,
            // keeping the attribute text and its single quotes unchanged.
            Assert.AreEqual("<a id='#123'></a>", bodyContent.ToString());
        });
    }

    /// <summary>
    /// The body-tag handler follows the same validation rules as the anchor handler: null process
    /// state, chunk or args give ArgumentNullException.
    /// </summary>
    [Test]
    public void HandleBodyTagOpen_ProcessStateIsNull_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() => MobileProcessStateExtensions.HandleBodyTagOpen(null, _emptyChunk, _emptyProcessorArgs));
    }

    [Test]
    public void HandleBodyTagOpen_HtmlChunkIsNull_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() => MobileProcessStateExtensions.HandleBodyTagOpen(new Mock<IMobileProcessState>().Object, null, _emptyProcessorArgs));
    }

    [Test]
    public void HandleBodyTagOpen_ProcessorArgsAreNull_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() => MobileProcessStateExtensions.HandleBodyTagOpen(new Mock<IMobileProcessState>().Object, _emptyChunk, null!));
    }

    [Test]
    public void HandleBodyTagOpen_ProcessStateIsNotOfTypeMobileProcessState_ThrowsArgumentOutOfRangeException()
    {
        // As with the anchor handler, a process state that is not an IMobileProcessState is
        // rejected with ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => MobileProcessStateExtensions.HandleBodyTagOpen(new Mock<IProcessState>().Object, _emptyChunk, _emptyProcessorArgs));
    }
}
