using System;
using System.Reflection;
using Ralmetra.Mobile.IoC.DryIoc;

namespace Ralmetra.Mobile.IoC
{
    /// <summary>
    /// Builds the app's container. The registration modules live in parts that reference this
    /// one, so they are called by name: a module whose part is not in the app is passed over.
    /// </summary>
    public static class ContainerIniter
    {
        /// <summary>
        /// In this order, so that a later module's registration of a service wins.
        /// </summary>
        private static readonly string[] CommonModules =
        {
            "Ralmetra.Kindle.Common.KindleCommonModuleConfiguration, Ralmetra.Kindle.Common",
            "Ralmetra.Kindle.Db.KindleDbModuleConfigurationNew, Ralmetra.Kindle.Db",
            "Ralmetra.Kindle.Domain.KindleDomainModuleConfiguration, Ralmetra.Kindle.Domain",
            "Ralmetra.Kindle.Sync.KindleSyncModuleConfiguration, Ralmetra.Kindle.Sync",
            "Ralmetra.Mobile.AudioPlayer.AudioModuleConfiguration, Ralmetra.Mobile.AudioPlayer",
            "Ralmetra.Mobile.Common.CommonModuleConfiguration, Ralmetra.Mobile.Common",
            "Ralmetra.Mobile.Db.MobileDbModuleConfiguration, Ralmetra.Mobile.Db",
            "Ralmetra.Mobile.Domain.DomainModuleConfiguration, Ralmetra.Mobile.Domain",
            "Ralmetra.Mobile.LegacyDB.LegacyDBModuleConfiguration, Ralmetra.Mobile.LegacyDB",
            "Ralmetra.Mobile.Sync.SyncModuleConfiguration, Ralmetra.Mobile.Sync",
            "Ralmetra.Mobile.Kindle.KindleModuleConfiguration, Ralmetra.Mobile.Kindle",
            "Ralmetra.AppModuleConfiguration, Ralmetra",
        };

        public static void Setup()
        {
            IoCContainer.ConfigureContainer(new DryIocAdapter());
        }

        public static void RegisterCommonDependencies()
        {
            foreach (var module in CommonModules)
            {
                Type.GetType(module, false)
                    ?.GetMethod("ConfigureContainer", BindingFlags.Public | BindingFlags.Static, new[] { typeof(IContainer) })
                    ?.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { IoCContainer.Instance }, null);
            }
        }
    }
}
