using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Font;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Viewer.Font;
using Ralmetra.Viewer.Font.TTF;

namespace Ralmetra.Tests.Parts.Viewer;

/// <summary>
/// The reader's font cache: the font table follows the font files in the user's font folders, and
/// the reader's font list is read again; once, unless forced.
/// </summary>
public class ViewerFontCacheTests
{
    private string _fonts;
    private FakeRealmConfig _database;
    private IRealmFactory _realmFactory;
    private Mock<IViewerFontRepository> _viewerFonts;
    private ViewerFontCache _cache;

    [SetUp]
    public void SetUp()
    {
        _fonts = Directory.CreateTempSubdirectory("fonts").FullName;
        _database = new FakeRealmConfig();
        _realmFactory = RealmFactory.Create(_database);
        _viewerFonts = new Mock<IViewerFontRepository>();
        var container = new DryIocAdapter();
        // The repositories come from the app's container (the Realm factory resolves them there).
        IoCContainer.ConfigureContainer(container);
        MobileDbModuleConfiguration.ConfigureContainer(container);
        container.RegisterConstant(_realmFactory);
        container.RegisterConstant(Mock.Of<IPlatformInfo>(p => p.UserFontDirs == new[] { _fonts, Path.Combine(_fonts, "missing") }));
        container.RegisterConstant(_viewerFonts.Object);
        container.RegisterConstant<ITtfMetaReader>(new TtfMetaReader());
        _cache = new ViewerFontCache(container);
    }

    [TearDown]
    public void TearDown()
    {
        _database.Dispose();
        Directory.Delete(_fonts, true);
    }

    private List<(string path, long size)> StoredFonts() =>
        _realmFactory.UseRepository<IFontRepository, List<(string, long)>>(r => r.GetAllFontFiles().ToList().Select(f => (f.FilePath, f.FileSize)).ToList());

    [Test]
    public async Task Refresh_StoresTheFontFilesFound_AndDropsTheRowsOfRemovedOnes()
    {
        var font = Path.Combine(_fonts, "Serif.ttf");
        File.WriteAllBytes(font, new byte[42]);
        File.WriteAllText(Path.Combine(_fonts, "readme.txt"), "not a font");
        _realmFactory.UseRepository<IFontRepository>(r => r.CreateFontFile(Path.Combine(_fonts, "Removed.otf"), 7));

        await _cache.Refresh(false);

        CollectionAssert.AreEquivalent(new[] { (font, 42L) }, StoredFonts());
        _viewerFonts.Verify(r => r.Init(), Times.Once);
    }

    [Test]
    public async Task Refresh_StoresTheFamilyReadFromANewFontFile()
    {
        File.WriteAllBytes(Path.Combine(_fonts, "Garamond.ttf"), TtfMetaReaderTests.Font(0x00010000, 0, (3, 1, "Garamond"), (3, 4, "Garamond Regular")));

        await _cache.Refresh(false);

        Assert.AreEqual("Garamond", _realmFactory.UseRepository<IFontRepository, string>(r => r.GetAllFontFiles().ToList().Single().FontFamily.ValueOr("")));
    }

    [Test]
    public async Task Refresh_LooksAgainOnlyWhenForced()
    {
        await _cache.Refresh(false);
        File.WriteAllBytes(Path.Combine(_fonts, "Late.otf"), new byte[3]);

        await _cache.Refresh(false);
        Assert.IsEmpty(StoredFonts());

        await _cache.Refresh(true);
        Assert.AreEqual(1, StoredFonts().Count);
        _viewerFonts.Verify(r => r.Init(), Times.Exactly(2));
    }
}
