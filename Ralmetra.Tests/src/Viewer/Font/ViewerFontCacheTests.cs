/*
 * Tests ViewerFontCache.Refresh against a Realm opened from a FakeRealmConfig and against mocked
 * platform, font-repository, metadata-reader and viewer-font-repository services, all registered
 * in a DryIoc container that each test hands to a new cache. Each test scripts the directory
 * listing through EnumerateDirectory, awaits Refresh and then checks the stored RealmFontFile
 * rows, the metadata reads or how many times the viewer font repository's Init ran. SetUp rebuilds
 * every mock, the Realm and the container before each test, so no state carries over between
 * tests.
 */
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Font;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Viewer.Font;
using Ralmetra.Viewer.Font.TTF;
using Moq;
using NUnit.Framework;
using Realms;
using System.Threading.Tasks;

namespace Ralmetra.Tests.Viewer.Font;

[TestFixture]
public class ViewerFontCacheTests
{
    private const string ResourcesDir = "Resources";

    /// <summary>
    /// The file names are matched as path suffixes by IsTestFontFile. The sizes are only stored in
    /// the seeded rows.
    /// </summary>
    private const string InconsolataFileName = "Inconsolata.otf";
    private const long InconsolataFileSize = 58560L;
    private const string RobotoFileName = "Roboto.ttf";
    private const long RobotoFileSize = 158604L;

    /// <summary>
    /// Number of Refresh calls in the repeat tests, and the Init count expected when force is set.
    /// </summary>
    private const int RefreshMultipleCount = 3;

    /// <summary>
    /// Holds exactly the two real test fonts; any path not ending in one of these, such as
    /// Removed.ttf, counts as foreign.
    /// </summary>
    private static readonly List<string> TestFontFileNames = [InconsolataFileName, RobotoFileName];

    private IContainer _container = null!;
    private IRealmFactory _realmFactory = null!;
    private Realm _realm = null!;
    private FakeRealmConfig _fakeRealmConfig = null!;

    private Mock<IFontRepository> _fontRepository = null!;
    private Mock<IPlatformInfo> _platformInfo = null!;
    private Mock<ITtfMetaReader> _ttfMetaReader = null!;
    private Mock<IViewerFontRepository> _viewerFontRepository = null!;

    /// <summary>
    /// Binds the method group string.EndsWith(string), so the path matches if it ends with either
    /// name: "Resources/Roboto.ttf" gives true, "Resources/Removed.ttf" gives false.
    /// </summary>
    private static bool IsTestFontFile(string path)
    {
        return TestFontFileNames.Any(path.EndsWith);
    }

    /// <summary>
    /// Needs exactly two paths, each ending in a test font name; two paths that both end in
    /// Roboto.ttf also pass, because names are not checked for distinctness.
    /// </summary>
    private static bool AreAllTestFontFiles(IEnumerable<string> paths)
    {
        var pathsAsList = paths.ToList();

        return pathsAsList.Count == TestFontFileNames.Count && pathsAsList.All(IsTestFontFile);
    }

    [SetUp]
    public void SetUp()
    {
        _container = new DryIocAdapter();
        _fakeRealmConfig = new FakeRealmConfig();
        // The factory is registered in the container, so rows seeded through _realm and rows read
        // after Refresh go through the same Realm configuration.
        _realmFactory = RealmFactory.Create(_fakeRealmConfig);
        _realm = _realmFactory.GetInstance();

        _fontRepository = new Mock<IFontRepository>();
        _fontRepository.SetupAllProperties();

        _platformInfo = new Mock<IPlatformInfo>();
        _platformInfo.SetupAllProperties();

        _ttfMetaReader = new Mock<ITtfMetaReader>();
        _ttfMetaReader.SetupAllProperties();

        _viewerFontRepository = new Mock<IViewerFontRepository>();
        _viewerFontRepository.SetupAllProperties();

        // Runs after every mock exists, because registration captures each mock's Object instance.
        ConfigureContainer();
    }

    [TearDown]
    public void TearDown()
    {
        // Closes the open instance before its configuration is disposed, reversing the order of
        // creation in SetUp.
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    private void ConfigureContainer()
    {
        // The shared configuration runs first, and then the test doubles and the factory are added
        // as constants.
        IoCContainer.ConfigureContainer(_container);

        _container.RegisterConstant(_fontRepository.Object);
        _container.RegisterConstant(_platformInfo.Object);
        _container.RegisterConstant(_realmFactory);
        _container.RegisterConstant(_ttfMetaReader.Object);
        _container.RegisterConstant(_viewerFontRepository.Object);
    }

    [Test]
    public async Task Refresh_Removes_Database_Entries_For_Removed_Font_Files()
    {
        // Seeds three rows, one of which points at a file the scripted listing leaves out.
        _realm.Write(() =>
        {
            _realm.Add(new RealmFontFile(Path.Combine(ResourcesDir, InconsolataFileName), InconsolataFileSize));
            _realm.Add(new RealmFontFile(Path.Combine(ResourcesDir, RobotoFileName), RobotoFileSize));
            _realm.Add(new RealmFontFile(Path.Combine(ResourcesDir, "Removed.ttf"), 20000L));
        });

        var viewerFontCache = new ViewerFontCache(_container);

        // The setup matches only the literal "Resources" argument, so the test also depends on
        // Refresh listing that directory.
        _platformInfo
            .SetupSequence(x => x.EnumerateDirectory(ResourcesDir))
            .Returns([Path.Combine(ResourcesDir, InconsolataFileName), Path.Combine(ResourcesDir, RobotoFileName)]);

        await viewerFontCache.Refresh().ConfigureAwait(false);

        // A new instance from the same factory reads what Refresh stored.
        using var realm = _realmFactory.GetInstance();

        Assert.Multiple(() =>
        {
            // Of the three seeded rows, two should remain: Removed.ttf is missing from the
            // listing, so its row must be gone.
            Assert.That(realm.All<RealmFontFile>().Count(), Is.EqualTo(2));

            foreach (var fontFile in realm.All<RealmFontFile>())
            {
                Assert.That(IsTestFontFile(fontFile.FilePath), Is.True);
            }
        });
    }

    [Test]
    public async Task Refresh_Reads_Font_Files_Metadata()
    {
        var viewerFontCache = new ViewerFontCache(_container);

        _platformInfo
            .SetupSequence(x => x.EnumerateDirectory(It.IsAny<string>()))
            .Returns([Path.Combine(ResourcesDir, InconsolataFileName), Path.Combine(ResourcesDir, RobotoFileName)]);

        await viewerFontCache.Refresh();

        // Each listed file should be read exactly once: two paths give two Read calls, and both
        // must be test fonts.
        _ttfMetaReader.Verify(x => x.Read(It.Is<string>(path => IsTestFontFile(path))), Times.Exactly(2));
    }

    [Test]
    public async Task Refresh_Creates_Database_Entries_For_New_Files()
    {
        var viewerFontCache = new ViewerFontCache(_container);

        _platformInfo
            .SetupSequence(x => x.EnumerateDirectory(It.IsAny<string>()))
            .Returns([Path.Combine(ResourcesDir, InconsolataFileName), Path.Combine(ResourcesDir, RobotoFileName)]);

        await viewerFontCache.Refresh();

        using var realm = _realmFactory.GetInstance();

        Assert.Multiple(() =>
        {
            // The Realm starts empty here, so both rows must have been created by Refresh from the
            // two listed paths.
            Assert.That(realm.All<RealmFontFile>().Count(), Is.EqualTo(2));

            foreach (var fontFile in realm.All<RealmFontFile>())
            {
                Assert.That(IsTestFontFile(fontFile.FilePath), Is.True);
            }
        });
    }

    [Test]
    public async Task CallingRefreshMultipleTimes_WithNoForce_ShouldCallMethodsOnlyOnce()
    {
        var viewerFontCache = new ViewerFontCache(_container);

        for (var i = 0; i < RefreshMultipleCount; i++)
        {
            // A sequence setup answers only as many calls as it has Returns entries, so it is set
            // up again before each Refresh to give every call the same two paths.
            _platformInfo
                .SetupSequence(x => x.EnumerateDirectory(It.IsAny<string>()))
                .Returns([Path.Combine(ResourcesDir, InconsolataFileName), Path.Combine(ResourcesDir, RobotoFileName)]);

            await viewerFontCache.Refresh();
        }

        // Across three unforced Refresh calls, Init should run once.
        _viewerFontRepository.Verify(x => x.Init(), Times.Once);
    }

    [Test]
    public async Task CallingRefreshMultipleTimes_WithForce_ShouldCallMethodsMultipleTimes()
    {
        var viewerFontCache = new ViewerFontCache(_container);

        for (var i = 0; i < RefreshMultipleCount; i++)
        {
            _platformInfo
                .SetupSequence(x => x.EnumerateDirectory(It.IsAny<string>()))
                .Returns([Path.Combine(ResourcesDir, InconsolataFileName), Path.Combine(ResourcesDir, RobotoFileName)]);

            await viewerFontCache.Refresh(force: true);
        }

        // With force set, every Refresh should reach Init, giving 3 calls for RefreshMultipleCount
        // = 3.
        _viewerFontRepository.Verify(x => x.Init(), Times.Exactly(RefreshMultipleCount));
    }
}
