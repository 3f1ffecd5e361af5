using Daltevan.DownloadManager;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Download.Cover;
using Ralmetra.Mobile.Sync.Download.Publication;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Ralmetra.Mobile.Sync.Download.Sample;
using Ralmetra.Mobile.Sync.Download.Temp;
using Ralmetra.Mobile.Sync.Position;
using Ralmetra.Mobile.Sync.Publications.Reviews;

namespace Ralmetra.Mobile.Sync;

/// <summary>
/// Registers the sync part's downloads, positions and reviews. The platform registers its download
/// services and the managers they share (audio files, publications, position sync) before the
/// common modules run, so those are left to it.
/// </summary>
public static class SyncModuleConfiguration
{
    public static void ConfigureContainer(IContainer container)
    {
        _ = SingletonFactory.FactoryMethod(() => new ExtendedStorageManager());
        _ = SingletonFactory.FactoryMethod(() => new TempFileDownloadService(IoCContainer.Instance));
        _ = SingletonFactory.FactoryMethod(() => new CoversDownloadManager(IoCContainer.Instance));
        _ = SingletonFactory.FactoryMethod(() => new SampleDownloadManager(IoCContainer.Instance));
        _ = SingletonFactory.FactoryMethod(() => new ReviewSyncService(IoCContainer.Instance));

        container.RegisterType<IExtendedStorageManager>(() => SingletonFactory.Instance<ExtendedStorageManager>());
        container.RegisterType<IEbookIoService, EbookIoService>();
        container.RegisterAsSingleton<Download.IGsmPermissionService, Download.GsmPermissionService>();
        container.RegisterType<ITempFileDownloadService>(() => SingletonFactory.Instance<TempFileDownloadService>());
        container.RegisterType<ICoversDownloadManager>(() => SingletonFactory.Instance<CoversDownloadManager>());
        container.RegisterType<ICoverDownloadService>(() => CoverDownloadService.Instance);
        container.RegisterType<ISampleDownloadManager>(() => SingletonFactory.Instance<SampleDownloadManager>());
        container.RegisterType<IDownloadStreamReceiver<SampleDownloadItem>>(() => new SampleStreamReceiver());
        container.RegisterType<IDownloadStreamReceiver<PublicationDownloadItem>>(() =>
            new PublicationStreamReceiver(IoCContainer.Instance.Resolve<IExtendedStorageManager>()));
        container.RegisterType<IDownloadStreamReceiver<AudioFileDownloadItem>>(() =>
            new AudioFileStreamReceiver(IoCContainer.Instance.Resolve<IExtendedStorageManager>(), IoCContainer.Instance.Resolve<IConnectionFactory>()));
        container.RegisterType<IPositionSyncHandler, PositionSyncHandler>();
        container.RegisterType<IReviewClientFactory, ReviewClientFactory>();
        container.RegisterType<IReviewSyncService>(() => SingletonFactory.Instance<ReviewSyncService>());
    }
}
