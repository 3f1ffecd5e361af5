/*
 * Registers the Kindle domain services in the IoC container. Factory methods for the logout,
 * content, purge and activation classes go to SingletonFactory. Each matching interface is
 * registered with a delegate that returns SingletonFactory's instance for that class, so every
 * resolution of those interfaces gets the same object, and with it the same private lock.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Kindle.Domain.Publications;
using Ralmetra.Mobile.IoC;
using System;

namespace Ralmetra.Kindle.Domain
{
    public static class KindleDomainModuleConfiguration
    {
        public static void ConfigureContainer(IContainer container)
        {
            if (container is null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            // The factories pass IoCContainer.Instance rather than the container argument, so the
            // argument is used only for the registrations below.
            SingletonFactory.FactoryMethod<KindleLogoutWorkflow>(() => new KindleLogoutWorkflow(IoCContainer.Instance));
            SingletonFactory.FactoryMethod<KindlePublicationContentService>(() => new KindlePublicationContentService(IoCContainer.Instance));
            SingletonFactory.FactoryMethod<KindleContentPurgeWorkflow>(() => new KindleContentPurgeWorkflow(IoCContainer.Instance));
            SingletonFactory.FactoryMethod<KindleActivationWorkflow>(() => new KindleActivationWorkflow(IoCContainer.Instance));

            container
                .RegisterType<IKindleLogoutWorkflow>(() => SingletonFactory.Instance<KindleLogoutWorkflow>());

            container
                .RegisterType<IKindlePublicationContentService>(() => SingletonFactory.Instance<KindlePublicationContentService>());

            container
                .RegisterType<IKindleContentPurgeWorkflow>(() => SingletonFactory.Instance<KindleContentPurgeWorkflow>());

            container
                .RegisterType<IKindleActivationWorkflow>(() => SingletonFactory.Instance<KindleActivationWorkflow>());

            // Registered without SingletonFactory, so the delegate builds a new
            // KindleTrashWorkflow each time it runs.
            container
                .RegisterType<IKindleTrashWorkflow>(() => new KindleTrashWorkflow(IoCContainer.Instance));

        }
    }
}
