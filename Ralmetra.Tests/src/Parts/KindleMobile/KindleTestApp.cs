using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Db.Settings;
using Ralmetra.Kindle.Db.Unlimited;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Domain.Publications;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Sync.Mobi;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;

namespace Ralmetra.Tests.Parts.KindleMobile;

/// <summary>
/// The app's Kindle feature as its container joins it (database, files, workflows), over an
/// in-memory Kindle database and a temporary folder, with a Kindle activated and attached at
/// KindleRoot.
/// </summary>
internal sealed class KindleTestApp : IDisposable
{
    public const string SerialNumber = "G000AB1234567890";

    private readonly FakeKindleRealmConfig _realmConfig = new();

    public KindleTestApp()
    {
        Folder = Path.Combine(Path.GetTempPath(), "kindle-app-" + Guid.NewGuid().ToString("N"));
        KindleRoot = Path.Combine(Folder, "kindle");
        RealmFactory = new KindleRealmFactory(_realmConfig);
        Connectivity.Setup(c => c.IsConnected).Returns(true);

        IoCContainer.ConfigureContainer(Container);
        Container.RegisterType<IKindleRealmFactory>(() => RealmFactory);
        Container.RegisterType<IKindleSettingsRepository, KindleSettingsRepository>();
        Container.RegisterType<IKindlePublicationFactory, KindlePublicationFactory>();
        Container.RegisterType<IKindlePublicationRepository, KindlePublicationRepository>();
        Container.RegisterType<IKindlePublicationTransferRepository, KindlePublicationTransferRepository>();
        Container.RegisterType<IKindleUnlimitedInfoRepository, KindleUnlimitedInfoRepository>();
        Container.RegisterType<IKindleSettingsReader>(() => new KindleSettingsReader(Container));
        Container.RegisterType<IKindlePublicationFileService>(() => new KindlePublicationFileService());
        Container.RegisterType<IKindlePublicationContentService>(() => new KindlePublicationContentService(Container));
        Container.RegisterType<IKindleContentPurgeWorkflow>(() => new KindleContentPurgeWorkflow(Container));
        Container.RegisterType<IKindleRemoveFileWorkflow>(() => new KindleRemoveFileWorkflow(Container));
        Container.RegisterType<IMobiHeaderReader, MobiHeaderReader>();
        Container.RegisterType<IKindleConnectivity>(() => Connectivity.Object);
        Container.RegisterType<IKindleExtendedStorageManager>(() => new KindleExtendedStorageManager());

        var platform = new Mock<IKindlePlatformInfo>();
        platform.Setup(p => p.KindleDocumentsDir).Returns(Path.Combine(Folder, "books"));
        KindleConfigIniter.InitConfig(RealmFactory, platform.Object);
        RealmFactory.UseRepository<IKindleSettingsRepository>(settings =>
        {
            settings.KindleConfig.SaveKindleConfig(1, SerialNumber, "serial.dat");
            settings.KindleConfig.UpdateDeviceRootPath(KindleRoot);
        });
    }

    public string Folder { get; }

    public string KindleRoot { get; }

    public DryIocAdapter Container { get; } = new();

    public KindleRealmFactory RealmFactory { get; }

    public Mock<IKindleConnectivity> Connectivity { get; } = new();

    /// <summary>
    /// Where the app keeps the book's copy for this Kindle.
    /// </summary>
    public string BookPath(long remoteId) => Path.Combine(Folder, "books", remoteId.ToString(), SerialNumber, remoteId + ".mobi");

    /// <summary>
    /// Records a book of the Kindle shelf whose file is known (downloaded or not).
    /// </summary>
    public void AddBook(long remoteId, bool downloaded) =>
        RealmFactory.WithRealm(realm => realm.Write(() => realm.Add(new KindlePublication
        {
            RemoteId = remoteId,
            Title = "Book " + remoteId,
            FileName = remoteId.ToString(),
            IsDownloaded = downloaded,
            ContentValue = new KindlePublicationContent { RemoteFileName = remoteId + ".mobi", IsDownloaded = downloaded }
        })));

    public T Read<T>(Func<Realms.Realm, T> read) => RealmFactory.WithRealm(read);

    public void Dispose()
    {
        _realmConfig.Dispose();
        if (Directory.Exists(Folder))
        {
            Directory.Delete(Folder, true);
        }
    }
}
