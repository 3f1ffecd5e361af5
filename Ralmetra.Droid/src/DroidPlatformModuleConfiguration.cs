/*
 * Registers the Android implementations of shared services in the IoC container. Most
 * registrations are factory lambdas that return the existing singleton instances. The sync error
 * handler is registered under the name "DroidSyncErrorHandler". The last five map an interface to
 * a concrete type and leave construction to the container.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.IoC;
using Ralmetra.Sync;

namespace Ralmetra.Droid
{
    public static class DroidPlatformModuleConfiguration
    {
        public static void ConfigureContainer(IContainer container)
        {
            // Both platform interfaces resolve through the same
            // SingletonFactory.Instance<DroidPlatformInfo>() call, and shared code that uses them
            // expects DroidPlatformInfo.Init to have run already.
            container.RegisterType<Mobile.Common.IPlatformInfo>(() => SingletonFactory.Instance<DroidPlatformInfo>());
            container.RegisterType<Kindle.Common.Platform.IKindlePlatformInfo>(() => SingletonFactory.Instance<DroidPlatformInfo>());
            container.RegisterType<IAutoSyncService>(() => DroidSyncService.Instance);
            container.RegisterType<Mobile.Sync.Download.Publication.IPublicationDownloadService>(() => Download.DroidPublicationDownloadService.Instance);
            container.RegisterType<Mobile.Sync.Download.Publication.Audio.IAudioDownloadService>(() => Download.DroidAudioDownloadService.Instance);
            container.RegisterType<Mobile.Sync.Download.Sample.ISampleDownloadService>(() => Download.DroidSampleDownloadService.Instance);
            container.RegisterType<Ralmetra.Handlers.IHandleEvent>(() => SingletonFactory.Instance<Sync.DroidSyncErrorHandler>(), "DroidSyncErrorHandler");

            container.RegisterType<INativeAppStateService>(() => Native.DroidAppStateService.Instance);
            container.RegisterType<ViewModels.OnBoarding.IUpdateInfoService, Native.DroidUpdateInfoService>();
            container.RegisterType<Store.IStoreNavigationService, Native.Store.DroidStoreNavigationService>();
            container.RegisterType<Mobile.Db.Migrator.IDatabaseMigrator, Mobile.Db.Migrator.DatabaseMigrator>();
            container.RegisterType<Ralmetra.Handlers.IPermissionHandler, Native.DroidPermissionHandler>();
        }
    }
}
