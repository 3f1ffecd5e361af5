/*
 * Checks that an HtmlLoadSettings built from a page size, margin, column flag and font size
 * exposes the viewer mode, text alignment, line spacing, page animation flag, quote color and font
 * set up on Moq mocks of the reader and font settings. It also checks that the page width and
 * height are derived from the size and margin. Each test calls CreateSut, which sets up the mock
 * getters first and then runs the builder. The tests only read properties and call PageWidth or
 * PageHeight on the result.
 */
using Ralmetra.Epub;
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Viewer.Font;
using Moq;
using NUnit.Framework;
using Optional;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Tests.Epub.ProcessedContent;

[TestFixture]
public class HtmlContentLoadSettingsTests
{
    /// <summary>
    /// Default for every quote-color parameter of CreateSut, so tests that don't check the color
    /// can still build settings.
    /// </summary>
    private const string DefaultQuoteColor = "#02A276";

    /// <summary>
    /// Its CurrentFont getter is set up in CreateSut, and its object is one of the two constants
    /// SetupContainer registers.
    /// </summary>
    private Mock<IViewerFontSettings> _viewerFontSettings = null!;
    private Mock<IRealmFactory> _realmFactory = null!;

    private Mock<ISettingsRepository> _settingsRepository = null!;
    /// <summary>
    /// Its mode, alignment, line spacing, animation and quote color getters are set up in CreateSut
    /// with the values each test passes.
    /// </summary>
    private Mock<IReaderSettings> _readerSettings = null!;

    private IContainer _container = null!;

    private Realm _inMemoryRealm = null!;
    private FakeRealmConfig _fakeRealmConfig = null!;

    [TearDown]
    public void TearDown()
    {
        _container.Dispose();
        _inMemoryRealm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    /// <summary>
    /// Makes a fresh DryIoc adapter the global IoCContainer, then registers the mocked realm
    /// factory and font settings as constants, so anything resolving those interfaces through
    /// IoCContainer.Instance gets the mocks.
    /// </summary>
    private void SetupContainer()
    {
        _container = new DryIocAdapter();
        IoCContainer.ConfigureContainer(_container);
        IoCContainer.Instance.RegisterConstant(_realmFactory.Object);
        IoCContainer.Instance.RegisterConstant(_viewerFontSettings.Object);
    }

    [Test]
    public void Construct_SetsValueSameAsInReaderSettings()
    {
        // arrange
        var sut = CreateSut(320, 480, 16, 14, ViewerMode.Double, ViewerTextAlign.Justify, 2, true, false, "#123ABC");

        //Assert
        Assert.AreEqual(ViewerMode.Double, sut.ViewerMode);
        Assert.AreEqual(ViewerTextAlign.Justify, sut.TextAlignment);
        // The mock returns lineSpacing.Some(), so the property is compared as an Optional holding
        // 2.0, not as a bare double.
        Assert.AreEqual(2d.Some(), sut.LineSpacing);
        Assert.AreEqual(true, sut.UsePageAnimation);
        Assert.AreEqual("#123ABC", sut.NewQuoteColor);
    }

    [Test]
    public void Construct_ReadsViewerFontSettingFontValue()
    {
        // arrange
        var viewerFont = ViewerFont
            .Embedded(
                displayName: "display name",
                familyName: "family name",
                fontFilePath: "path")
            .Create();
        // The later AreSame checks reference identity: the built settings must hand back the exact
        // font instance that CurrentFont returns, not an equal copy.
        var sut = CreateSut(viewerFont, 320, 480, 16, 14, ViewerMode.Single, ViewerTextAlign.Left, 2, false, false, DefaultQuoteColor);

        //Assert
        Assert.AreSame(viewerFont, sut.Font);
    }

    /// <summary>
    /// Height 480 with margin 10 expects 460, which is 480 minus twice the margin.
    /// </summary>
    [Test]
    public void PageHeight_CalculatesCorrectPageHeight()
    {
        // arrange
        var sut = CreateSut(320, 480, 10, 14, ViewerMode.Single, ViewerTextAlign.Left, 2, false, false, DefaultQuoteColor);

        //Assert
        Assert.AreEqual(460, sut.PageHeight());
    }

    /// <summary>
    /// Width 320 with margin 10 expects 300, which is 320 minus twice the margin.
    /// </summary>
    [Test]
    public void PageWidth_CalculatesCorrectPageWidth_ForOneColumnView()
    {
        // arrange
        var sut = CreateSut(320, 480, 10, 14, ViewerMode.Single, ViewerTextAlign.Left, 2, false, false, DefaultQuoteColor);

        //Assert
        Assert.AreEqual(300, sut.PageWidth());
    }

    /// <summary>
    /// Mode stays Single while hasTwoColumns is true, so the two-column width here depends on the
    /// builder flag alone. The expected 140 equals (320 − 4 × 10) / 2.
    /// </summary>
    [Test]
    public void PageWidth_CalculatesCorrectPageWidth_ForTwoColumnView()
    {
        // arrange
        var sut = CreateSut(320, 480, 10, 14, ViewerMode.Single, ViewerTextAlign.Left, 2, false, true, DefaultQuoteColor);

        //Assert
        Assert.AreEqual(140, sut.PageWidth());
    }

    /// <summary>
    /// Overload for tests that don't care about the font. It forwards every argument to the
    /// font-taking overload with ViewerFont.Default.
    /// </summary>
    private HtmlLoadSettings CreateSut(int pageWidth = 320, int pageHeight = 480, int margin = 16, double fontSize = 14, ViewerMode mode = ViewerMode.Single, ViewerTextAlign textAlign = ViewerTextAlign.Left,
        double lineSpacing = 2, bool usePageAnimation = false, bool hasTwoColumns = false, string newQuoteColor = DefaultQuoteColor)
    {
        return CreateSut(ViewerFont.Default, pageWidth, pageHeight, margin, fontSize, mode, textAlign, lineSpacing, usePageAnimation, hasTwoColumns, newQuoteColor);
    }

    /// <summary>
    /// The builder call takes only the size, margin, column flag and font size. These getter setups
    /// are therefore how each test feeds in the other values it asserts on, and they must run
    /// before Build.
    /// </summary>
    private HtmlLoadSettings CreateSut(ViewerFont font, int pageWidth = 320, int pageHeight = 480, int margin = 16, double fontSize = 14, ViewerMode mode = ViewerMode.Single, ViewerTextAlign textAlign = ViewerTextAlign.Left,
        double lineSpacing = 2, bool usePageAnimation = false, bool hasTwoColumns = false, string newQuoteColor = DefaultQuoteColor)
    {
        _viewerFontSettings
            .SetupGet(x => x.CurrentFont)
            .Returns(font);

        _readerSettings
            .SetupGet(x => x.Mode)
            .Returns(mode);

        _readerSettings
            .SetupGet(x => x.TextAlignment)
            .Returns(textAlign);

        _readerSettings
            .SetupGet(x => x.LineSpacing)
            .Returns(lineSpacing.Some());

        _readerSettings
            .SetupGet(x => x.UsePageAnimation)
            .Returns(usePageAnimation);

        _readerSettings
            .SetupGet(x => x.NewQuoteColor)
            .Returns(newQuoteColor);

        var size = new PageSize(pageWidth, pageHeight);
        return new HtmlLoadSettings.Builder(size, margin, hasTwoColumns, fontSize)
            .Build();
    }

    /// <summary>
    /// Runs the given function against the shared in-memory realm and returns whatever settings it
    /// produces.
    /// </summary>
    private HtmlLoadSettings UseRealm(Func<Realm, HtmlLoadSettings> action)
    {
        return action(_inMemoryRealm);
    }
}
