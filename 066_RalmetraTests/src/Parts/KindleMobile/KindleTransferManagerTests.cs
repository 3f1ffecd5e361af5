using System.Reactive.Linq;
using Optional;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Db.Unlimited;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Domain.Publications;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Sync.Download.Publication;
using Ralmetra.Kindle.Sync.Errors;
using Ralmetra.Kindle.Sync.License;
using Ralmetra.Kindle.Sync.Shelves;
using Ralmetra.Kindle.Sync.Transfer;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Realms;

namespace Ralmetra.Tests.Parts.KindleMobile;

[TestFixture]
public class KindleTransferManagerTests
{
    private const long BookId = 4711;
    private const string SerialNumber = "G000AB1234567890";

    private string _folder;
    private string _kindleRoot;
    private FakeKindleRealmConfig _realmConfig;
    private KindleRealmFactory _realmFactory;
    private Mock<IKindleConnectivity> _connectivity;
    private byte[] _book;

    [SetUp]
    public void SetUp()
    {
        _folder = Path.Combine(Path.GetTempPath(), "kindle-transfer-" + Guid.NewGuid().ToString("N"));
        _kindleRoot = Path.Combine(_folder, "kindle");
        _realmConfig = new FakeKindleRealmConfig();
        _realmFactory = new KindleRealmFactory(_realmConfig);
        _connectivity = new Mock<IKindleConnectivity>();
        _connectivity.Setup(c => c.IsConnected).Returns(true);

        var container = new DryIocAdapter();
        IoCContainer.ConfigureContainer(container);
        container.RegisterType<IKindleRealmFactory>(() => _realmFactory);
        container.RegisterType<IKindleSettingsRepository, KindleSettingsRepository>();
        container.RegisterType<IKindlePublicationFactory, KindlePublicationFactory>();
        container.RegisterType<IKindlePublicationRepository, KindlePublicationRepository>();
        container.RegisterType<IKindlePublicationTransferRepository, KindlePublicationTransferRepository>();
        container.RegisterType<IKindleUnlimitedInfoRepository, KindleUnlimitedInfoRepository>();
        container.RegisterType<Ralmetra.Kindle.Db.Settings.IKindleSettingsReader>(() => new Ralmetra.Kindle.Db.Settings.KindleSettingsReader(container));
        container.RegisterType<IKindlePublicationFileService>(() => new KindlePublicationFileService());
        container.RegisterType<IKindlePublicationContentService>(() => new KindlePublicationContentService(container));
        container.RegisterType<IKindleContentPurgeWorkflow>(() => new KindleContentPurgeWorkflow(container));
        container.RegisterType<IKindleDevice>(() => new FolderKindle());
        container.RegisterType<IKindleConnectivity>(() => _connectivity.Object);
        container.RegisterType<IKindleExtendedStorageManager>(() => FileStorage());
        container.RegisterType<IKindlePublicationDownloadService>(() => Mock.Of<IKindlePublicationDownloadService>());
        container.RegisterType<IKindlePublicationStatusService>(() => new KindlePublicationStatusService(container));
        container.RegisterType<IKindleDeviceLicenseManager>(() => new KindleDeviceLicenseManager(container));
        container.RegisterType<IKindlePublicationTransferService>(() => new KindlePublicationTransferService(container));

        var platform = new Mock<IKindlePlatformInfo>();
        platform.Setup(p => p.KindleDocumentsDir).Returns(Path.Combine(_folder, "books"));
        KindleConfigIniter.InitConfig(_realmFactory, platform.Object);
        _realmFactory.UseRepository<IKindleSettingsRepository>(settings =>
        {
            settings.KindleConfig.SaveKindleConfig(1, SerialNumber, "serial.dat");
            settings.KindleConfig.UpdateDeviceRootPath(_kindleRoot);
        });

        // A book downloaded for this Kindle: its record and its file under the Kindle document folder.
        _book = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
        var bookFolder = Path.Combine(_folder, "books", "4711", SerialNumber);
        Directory.CreateDirectory(bookFolder);
        File.WriteAllBytes(Path.Combine(bookFolder, "4711.mobi"), _book);
        _realmFactory.WithRealm(realm => realm.Write(() => realm.Add(new KindlePublication
        {
            RemoteId = BookId,
            Title = "Book",
            FileName = "4711",
            IsDownloaded = true,
            ContentValue = new KindlePublicationContent { RemoteFileName = "4711.mobi", IsDownloaded = true }
        })));
    }

    [TearDown]
    public void TearDown()
    {
        _realmConfig.Dispose();
        if (Directory.Exists(_folder))
        {
            Directory.Delete(_folder, true);
        }
    }

    [Test]
    public void Transfer_CopiesDownloadedBookToKindleDocumentsAndRecordsIt()
    {
        var request = KindleTransferRequest.DownloadAndDelete(new[] { BookId }, Array.Empty<long>());

        var result = new KindleTransferManager(IoCContainer.Instance).Transfer(request).Wait();

        Assert.That(result, Is.EqualTo(Option.Some<Guid, KindleTransferError>(request.RequestId)));
        Assert.That(File.ReadAllBytes(Path.Combine(_kindleRoot, "documents", "4711.azw")), Is.EqualTo(_book));
        _realmFactory.WithRealm(realm =>
        {
            Assert.That(realm.All<KindlePublicationTransfer>().Single().RemoteId, Is.EqualTo(BookId));
            Assert.That(realm.All<KindlePublication>().Single().DeviceStatus, Is.EqualTo(KindleDevicePublicationStatus.PublicationAtDevice));
        });
    }

    [Test]
    public void Transfer_WithoutNetwork_AnswersNoNetworkAndCopiesNothing()
    {
        _connectivity.Setup(c => c.IsConnected).Returns(false);
        var request = KindleTransferRequest.DownloadAndDelete(new[] { BookId }, Array.Empty<long>());

        var result = new KindleTransferManager(IoCContainer.Instance).Transfer(request).Wait();

        Assert.That(result, Is.EqualTo(Option.None<Guid, KindleTransferError>(KindleTransferError.NoNetwork(request.RequestId))));
        Assert.That(Directory.Exists(Path.Combine(_kindleRoot, "documents")), Is.False);
    }

    /// <summary>
    /// The app's file storage, for reading the downloaded book.
    /// </summary>
    private static IKindleExtendedStorageManager FileStorage()
    {
        var storage = new Mock<IKindleExtendedStorageManager>();
        storage.Setup(s => s.OpenFileRead(It.IsAny<string>())).Returns<string>(File.OpenRead);
        return storage.Object;
    }

    /// <summary>
    /// A Kindle as a folder: its books stand in "documents", named by remote id.
    /// </summary>
    private sealed class FolderKindle : IKindleDevice
    {
        public void DeleteRalmetraPublications(string rootPath, IReadOnlyCollection<long> publicationRemoteIds)
        {
            foreach (var id in publicationRemoteIds)
            {
                File.Delete(Path.Combine(rootPath, "documents", id + ".azw"));
            }
        }

        public IEnumerable<IKindlePublicationOnDevice> ListRalmetraPublications(string rootPath)
        {
            var documents = Path.Combine(rootPath, "documents");
            return Directory.Exists(documents)
                ? Directory.GetFiles(documents, "*.azw").Select(f => new KindlePublicationOnDevice(long.Parse(Path.GetFileNameWithoutExtension(f)), f, string.Empty)).ToList()
                : new List<IKindlePublicationOnDevice>();
        }

        public void StorePublication(string rootPath, string fileName, Stream dataStream)
        {
            var documents = Directory.CreateDirectory(Path.Combine(rootPath, "documents"));
            using var file = File.Create(Path.Combine(documents.FullName, fileName));
            dataStream.CopyTo(file);
        }

        public void UpdatePublicationsLicense(IList<IKindlePublicationOnDevice> publicationsOnDevice, DateTimeOffset expirationDate)
        {
        }

        public Option<ReadLocation> GetReadingStats(string rootPath, long publicationId) => Option.None<ReadLocation>();
    }
}
