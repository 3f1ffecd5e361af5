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
using Ralmetra.Mobile.Sync.Publications;
using Ralmetra.Mobile.Sync.Publications.Formats;
using Ralmetra.Mobile.Sync.Publications.Meta;
using Ralmetra.Mobile.Sync.Publications.Rating;
using Ralmetra.Mobile.Sync.Publications.Reviews;
using Ralmetra.Mobile.Sync.Shelves;

namespace Ralmetra.Mobile.Sync;

/// <summary>
/// Registers the sync part's downloads, positions, reviews and the services of a full sync (each
/// made with the sync's realm, see SyncManager). The platform registers its download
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
        container.RegisterType<ISyncContentFilterService, SyncContentFilterService>();
        container.RegisterType<IPublicationSyncService, PublicationSyncService>();
        container.RegisterType<IShelvesSyncService, ShelvesSyncService>();
        container.RegisterType<ITrashSyncService, TrashSyncService>();
        container.RegisterType<IPublicationMetaSyncService, PublicationMetaSyncService>();
        container.RegisterType<ITextFragmentSyncService, TextFragmentSyncService>();
        container.RegisterType<IPublicationRatingSyncService, PublicationRatingSyncService>();
        container.RegisterType<IAvailableFormatsClientFactory, AvailableFormatsClientFactory>();
        container.RegisterType<IAvailableFormatsSyncService, AvailableFormatsSyncService>();
        container.RegisterType<IRemovePublicationSyncService, RemovePublicationSyncService>();
    }
}
