/*
 * Tests ViewerFontRepository, built from a DryIoc container that holds mocked font-repository,
 * platform and preview-generator services plus a Realm factory from a FakeRealmConfig. The tests
 * check three things: GetFonts refuses to run before Init; the internal fonts include the default
 * kind; and no more than 30 external fonts are returned. They also use a counter on
 * UpdateImagePreview to track when previews for embedded fonts are generated: on the first
 * GetInternalFonts before Init, but not on a GetInternalFonts after Init.
 */
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Font;
using Ralmetra.Mobile.Db.Font.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Viewer.Font;
using Moq;
using NUnit.Framework;
using Optional;
using Realms;

namespace Ralmetra.Tests.Viewer.Font;

[TestFixture]
public class ViewerFontRepositoryTests
{
    private IContainer _container = null!;
    private IRealmFactory _realmFactory = null!;
    private Realm _realm = null!;
    private FakeRealmConfig _fakeRealmConfig = null!;

    private Mock<IFontRepository> _fontRepository = null!;
    private Mock<IPlatformInfo> _platformInfo = null!;
    private Mock<IViewerFontPreviewGenerator> _previewGenerator = null!;

    /// <summary>
    /// Builds count mock font files with ids from 0 to count − 1. For count = 2, the paths are
    /// "/Fonts/External0.ttf" and "/Fonts/External1.ttf", and the family and subfamily are
    /// "External font 0" and "External font 1", wrapped as present Option values. The projection is
    /// deferred, so each enumeration of the result creates new mock objects.
    /// </summary>
    private static IQueryable<IFontFile> GenerateExternalFontFiles(int count)
    {
        return Enumerable
            .Range(0, count)
            .Select(id =>
            {
                var fontFileMock = new Mock<IFontFile>();

                fontFileMock
                    .SetupGet(x => x.FontFamily)
                    .Returns($"External font {id}".Some());
                fontFileMock
                    .SetupGet(x => x.FontSubfamily)
                    .Returns($"External font {id}".Some());
                fontFileMock
                    .SetupGet(x => x.FilePath)
                    .Returns($"/Fonts/External{id}.ttf");

                return fontFileMock.Object;
            })
            .AsQueryable();
    }

    [SetUp]
    public void SetUp()
    {
        _container = new Mobile.IoC.DryIoc.DryIocAdapter();
        _fakeRealmConfig = new FakeRealmConfig();
        _realmFactory = RealmFactory.Create(_fakeRealmConfig);
        _realm = _realmFactory.GetInstance();

        _fontRepository = new Mock<IFontRepository>();
        _fontRepository.SetupAllProperties();

        _platformInfo = new Mock<IPlatformInfo>();
        _platformInfo.SetupAllProperties();

        _previewGenerator = new Mock<IViewerFontPreviewGenerator>();
        _previewGenerator.SetupAllProperties();

        ConfigureContainer();
    }

    private void ConfigureContainer()
    {
        IoCContainer.ConfigureContainer(_container);

        _container.RegisterConstant(_fontRepository.Object);
        _container.RegisterConstant(_platformInfo.Object);
        _container.RegisterConstant(_realmFactory);
        _container.RegisterConstant(_previewGenerator.Object);
    }

    [TearDown]
    public void TearDown()
    {
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    [Test]
    public void GetFonts_Throws_InvalidOperationException_When_Init_Was_Not_Previously_Called()
    {
        var repository = new ViewerFontRepository(_container);

        // Init is never called here, so any call to GetFonts must throw.
        Assert.Throws<InvalidOperationException>(() => repository.GetFonts());
    }

    [Test]
    public void GetFonts_Results_Contain_All_GetInternalFonts_Results()
    {
        var repository = new ViewerFontRepository(_container);

        repository.Init();

        var fonts = repository.GetFonts().ToList();

        // NUnit compares the two lists element by element, so the fonts must match the internal
        // fonts in the same order. No external files are set up, so GetAllFontFiles gives the
        // loose mock's default.
        Assert.AreEqual(repository.GetInternalFonts().ToList(), fonts);
    }

    [Test]
    public void GetFonts_Returns_No_More_Than_30_External_Fonts(
        [Values(29, 30, 31)] int externalFonts)
    {
        _ = _fontRepository
            .Setup(x => x.GetAllFontFiles())
            .Returns(GenerateExternalFontFiles(externalFonts));

        var repository = new ViewerFontRepository(_container);

        repository.Init();

        // Only fonts of kind External are counted. Internal and default fonts do not count toward
        // the cap of 30.
        Assert.LessOrEqual(
            repository
                .GetFonts()
                .Count(x => x.Kind == ViewerFontKind.External),
            30);
    }

    [Test]
    public void GetInternalFonts_Results_Always_Contain_Default_Font()
    {
        var repository = new ViewerFontRepository(_container);

        // Init is not called, so the default font must be present without it.
        Assert.IsTrue(
            repository
                .GetInternalFonts()
                .Any(x => x.Kind == ViewerFontKind.Default));
    }

    [Test]
    public void GetInternalFonts_Updates_Image_Previews_For_Embedded_Fonts_On_First_Call_When_Called_Before_Init()
    {
        var totalPreviewsUpdated = 0;

        _previewGenerator
            .Setup(x => x.UpdateImagePreview(It.IsAny<ViewerFont>()))
            .Callback(() => totalPreviewsUpdated++);

        var repository = new ViewerFontRepository(_container);

        // Taking the count before GetInternalFonts shows that the constructor alone produces no
        // previews; the first assertion requires this count to be 0.
        var previewsBeforeGetInternalFonts = totalPreviewsUpdated;

        _ = repository.GetInternalFonts();

        Assert.Multiple(() =>
        {
            Assert.AreEqual(0, previewsBeforeGetInternalFonts);
            Assert.Greater(totalPreviewsUpdated, previewsBeforeGetInternalFonts);
        });
    }

    [Test]
    public void GetInternalFonts_Does_Not_Update_Image_Previews_For_Embedded_Fonts_When_Was_Called_After_Init()
    {
        var externalPreviewsUpdated = 0;

        _previewGenerator
            .Setup(x => x.UpdateImagePreview(It.IsAny<ViewerFont>()))
            .Callback(() => externalPreviewsUpdated++);

        var repository = new ViewerFontRepository(_container);

        repository.Init();

        // Previews made during Init are excluded by this snapshot, so only calls caused by
        // GetInternalFonts itself would change the count.
        var previewsBeforeGetInternalFonts = externalPreviewsUpdated;

        _ = repository.GetInternalFonts();

        Assert.AreEqual(previewsBeforeGetInternalFonts, externalPreviewsUpdated);
    }
}
