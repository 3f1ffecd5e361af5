/*
 * Registers the sync module's services in a container. Four services are built through
 * SingletonFactory from IoCContainer.Instance. The sync manager and cover download service are
 * lazy per call, and the rest map interfaces straight to implementation types. KindleSyncManager
 * resolves its dependencies only when first requested, so they must be registered in this
 * container by then, whether here or elsewhere; the order of registrations within this method does
 * not matter.
 */
using System;
using Daltevan.DownloadManager;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Kindle.Sync.Connection;
using Ralmetra.Kindle.Sync.Download.Cover;
using Ralmetra.Kindle.Sync.Download.Publication;
using Ralmetra.Kindle.Sync.Mobi;
using Ralmetra.Kindle.Sync.Publications;
using Ralmetra.Kindle.Sync.Shelves;
using Ralmetra.Kindle.Sync.Stats;
using Ralmetra.Kindle.Sync.Transfer;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Sync
{
    public static class KindleSyncModuleConfiguration
    {
        public static void ConfigureContainer(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            // These are created once, lazily, from the global container, not the one passed
            // in, so their dependencies must be registered there before first use.
            SingletonFactory.FactoryMethod(() => new KindleConnectionFactory(IoCContainer.Instance));
            SingletonFactory.FactoryMethod(() => new KindleConnectionLoginHandler(IoCContainer.Instance));
            SingletonFactory.FactoryMethod(() => new KindlePublicationDownloadService(IoCContainer.Instance));
            SingletonFactory.FactoryMethod(() => new KindlePublicationDownloadManager(IoCContainer.Instance));

            // Each interface resolves through SingletonFactory.Instance, using the factory method
            // set above for that type.
            container.RegisterType<IKindleConnectionFactory>(SingletonFactory.Instance<KindleConnectionFactory>);
            container.RegisterType<IKindleConnectionLoginHandler>(SingletonFactory.Instance<KindleConnectionLoginHandler>);
            container.RegisterType<IKindlePublicationDownloadService>(SingletonFactory.Instance<KindlePublicationDownloadService>);
            container.RegisterType<IKindlePublicationDownloadManager>(SingletonFactory.Instance<KindlePublicationDownloadManager>);
            // One sync manager (it runs one sync at a time) and one cover queue per container.
            var syncManager = new Lazy<KindleSyncManager>(() => new KindleSyncManager(container));
            // Lazy's default thread-safe mode means concurrent first resolves still build only one
            // manager, so its single-sync lock and flag are shared by every caller of this
            // container.
            container.RegisterType<IKindleSyncManager>(() => syncManager.Value);
            var coverDownloadService = new Lazy<KindleCoverDownloadService>(() => new KindleCoverDownloadService(container));
            container.RegisterType<IKindleCoverDownloadService>(() => coverDownloadService.Value);

            // These map interfaces to implementation types directly, with no lazy or singleton
            // sharing set up here.
            container.RegisterType<IKindleSyncContentFilterService, KindleSyncContentFilterService>();
            container.RegisterType<IDownloadStreamReceiver<KindlePublicationDownloadItem>, KindlePublicationStreamReceiver>();

            container.RegisterType<IKindlePublicationTransferService, KindlePublicationTransferService>();
            container.RegisterType<IMobiHeaderReader, MobiHeaderReader>();
            container.RegisterType<IKindlePublicationSyncService, KindlePublicationSyncService>();
            container.RegisterType<IKindleTrashSyncService, KindleTrashSyncService>();
            container.RegisterType<IKindleReadingStatsService, KindleReadingStatsService>();
        }
    }
}
