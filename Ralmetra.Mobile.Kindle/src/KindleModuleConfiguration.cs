using System;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Domain.Publications;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Sync.License;
using Ralmetra.Kindle.Sync.Shelves;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle.Connection;
using Ralmetra.Mobile.Kindle.Sync;

namespace Ralmetra.Mobile.Kindle
{
    /// <summary>
    /// Registers the phone's Kindle parts (the Kindle over its storage folder, its serial number
    /// file, USB detection and whether the OS offers it, folder picking, attach and detach handling, the auto-sync service
    /// that runs sync and transfer requests) and the Kindle managers they run (activation, recycling,
    /// transfer). One instance each per container.
    /// </summary>
    public static class KindleModuleConfiguration
    {
        public static void ConfigureContainer(IContainer container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));

            container.RegisterType<IKindleDevice>(() => new KindleDevice());
            container.RegisterType<IKindleSerialNumberManager>(() => new KindleSerialNumberManager());
            container.RegisterType<IKindleDeviceDetector>(() => new KindleDeviceDetector());
            container.RegisterType<IKindleAvailabilityService>(() => new KindleAvailabilityService(container));
            container.RegisterType<IKindleDirectoryManager>(() => new KindleDirectoryManager());
            var connectionHandler = new Lazy<KindleConnectionHandler>(() => new KindleConnectionHandler(container));
            container.RegisterType<IKindleConnectionHandler>(() => connectionHandler.Value);

            var userManager = new Lazy<KindleUserManager>(() => new KindleUserManager(container));
            container.RegisterType<IKindleUserManager>(() => userManager.Value);
            var deviceManager = new Lazy<KindleDeviceManager>(() => new KindleDeviceManager(container));
            container.RegisterType<IKindleDeviceManager>(() => deviceManager.Value);
            container.RegisterType<IKindleUnlimitedManager>(() => new KindleUnlimitedManager(container));
            container.RegisterType<IKindleExtendedStorageManager>(() => new KindleExtendedStorageManager());
            container.RegisterType<IKindlePublicationStatusService>(() => new KindlePublicationStatusService(container));
            container.RegisterType<IKindleRemoveFileWorkflow>(() => new KindleRemoveFileWorkflow(container));
            container.RegisterType<IKindleDeviceLicenseManager>(() => new KindleDeviceLicenseManager(container));
            var transferManager = new Lazy<KindleTransferManager>(() => new KindleTransferManager(container));
            container.RegisterType<IKindleTransferManager>(() => transferManager.Value);
            var autoSyncService = new Lazy<KindleAutoSyncService>(() => new KindleAutoSyncService(container));
            container.RegisterType<IKindleAutoSyncService>(() => autoSyncService.Value);
        }
    }
}
