/*
 * Wires the Kindle database module into the IoC container in two stages. First, each service class
 * is given a factory method in SingletonFactory. Then each service interface is registered with a
 * lambda that returns SingletonFactory.Instance of that class, so resolving it goes through
 * SingletonFactory. The repositories are registered by concrete type instead. KindleRealmFactory's
 * factory method resolves IKindleRealmConfig from the global IoCContainer.Instance rather than
 * from the container argument, so that registration must be reachable through the global container
 * when the factory runs.
 */
using System;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Settings;
using Ralmetra.Kindle.Db.Unlimited;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Db
{
    public static class KindleDbModuleConfigurationNew
    {
        public static void ConfigureContainer(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            SingletonFactory.FactoryMethod(() => new KindlePublicationFileService());
            SingletonFactory.FactoryMethod(() => new KindlePublicationNotificationService());
            SingletonFactory.FactoryMethod(() => new KindleRealmConfig());
            SingletonFactory.FactoryMethod(() => new KindleRealmFactory(IoCContainer.Instance.Resolve<IKindleRealmConfig>()));
            SingletonFactory.FactoryMethod(() => new KindleRealmHolder());
            SingletonFactory.FactoryMethod(() => new KindlePublicationNotificationService());
            SingletonFactory.FactoryMethod(() => new KindleSettingsReader(IoCContainer.Instance));
            SingletonFactory.FactoryMethod(() => new KindleSettingsWriter(IoCContainer.Instance));

            // Each lambda here is evaluated at resolution time, not at registration, so it relies
            // on the matching FactoryMethod call above.
            container.RegisterType<IKindleRealmConfig>(() => SingletonFactory.Instance<KindleRealmConfig>());
            container.RegisterType<IKindleRealmFactory>(() => SingletonFactory.Instance<KindleRealmFactory>());
            container.RegisterType<IKindlePublicationFileService>(() => SingletonFactory.Instance<KindlePublicationFileService>());
            container.RegisterType<IKindleRealmHolder>(() => SingletonFactory.Instance<KindleRealmHolder>());
            // The controller interface and the service interface both resolve through the same
            // SingletonFactory entry for KindlePublicationNotificationService.
            container.RegisterType<IKindlePublicationNotificationController>(() => SingletonFactory.Instance<KindlePublicationNotificationService>());
            container.RegisterType<IKindlePublicationNotificationService>(() => SingletonFactory.Instance<KindlePublicationNotificationService>());
            container.RegisterType<IKindleSettingsReader>(() => SingletonFactory.Instance<KindleSettingsReader>());
            container.RegisterType<IKindleSettingsWriter>(() => SingletonFactory.Instance<KindleSettingsWriter>());
            
            // KindleSettingsRepository and KindleUnlimitedInfoRepository take a Realm in their
            // constructors, which ResolveWithKindleRealm can pass at resolution time.
            container.RegisterType<IKindleSettingsRepository, KindleSettingsRepository>();
            container.RegisterType<IKindleUnlimitedInfoRepository, KindleUnlimitedInfoRepository>();
            container.RegisterType<IKindlePublicationFactory, KindlePublicationFactory>();
            container.RegisterType<IKindlePublicationRepository, KindlePublicationRepository>();
            // KindlePublicationRepository is mapped twice: under its own interface, and as the
            // generic read repository for IKindlePublication.
            container.RegisterType<IKindleReadRepository<Publications.Model.IKindlePublication>, KindlePublicationRepository>();
            container.RegisterType<IKindlePublicationTransferRepository, KindlePublicationTransferRepository>();
        }
    }
}
