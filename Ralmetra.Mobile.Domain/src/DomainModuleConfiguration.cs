/*
 * Registers the domain services with the container. Most interfaces map straight to a concrete
 * type. The rest map to lambdas that return shared instances: static Instance properties, or
 * objects kept by SingletonFactory. The collection and synchronization services are given to
 * SingletonFactory as constructor lambdas first, and the later registrations fetch them back by
 * type. SyncRequestService.Instance backs two interfaces, so sync producers and sync consumers
 * share one object.
 */
using Ralmetra.Mobile.Common.App;
using Ralmetra.Mobile.Db.Audio;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.TextFragments;
using Ralmetra.Mobile.Domain.Collections;
using Ralmetra.Mobile.Domain.Exceptions;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.Domain.Samples;
using Ralmetra.Mobile.IoC;

using Ralmetra.Kindle.Db;
using Ralmetra.Mobile.Domain.KindlePublications;

namespace Ralmetra.Mobile.Domain
{
    public static class DomainModuleConfiguration
    {
        public static void ConfigureContainer(IContainer container)
        {
            // These constructor lambdas pass the global IoCContainer.Instance, not the container
            // argument, so these two services resolve their dependencies from the global
            // container.
            _ = Core.Utils.Client.SingletonFactory.FactoryMethod(() => new CollectionService(IoCContainer.Instance));

            _ = Core.Utils.Client.SingletonFactory.FactoryMethod(() => new SynchrobookService(IoCContainer.Instance));

            container.RegisterType<ITimeStatsService, TimeStatsService>();
            container.RegisterType<ITrashWorkflow, TrashWorkflow>();
            container.RegisterType<ISampleContentService, SampleContentService>();
            container.RegisterType<ISampleRemoveWorkflow, SampleRemoveWorkflow>();
            container.RegisterType<IPreactivationCleanupWorkflow, PreactivationCleanupWorkflow>();
            // Lambda registrations return the same static instance on every resolve, while type
            // registrations are left to the container's own lifetime rules.
            container.RegisterType<IPublicationContentService>(() => PublicationContentService.Instance);
            container.RegisterType<ISynchrobookService>(() => Core.Utils.Client.SingletonFactory.Instance<SynchrobookService>());
            container.RegisterType<ICollectionService>(() => Core.Utils.Client.SingletonFactory.Instance<CollectionService>());
            container.RegisterType<IRemoveFileWorkflow>(() => RemoveFileWorkflow.Instance);
            container.RegisterType<IPublicationAvailabilityService, PublicationAvailabilityService>();

            // Both sync interfaces resolve to one object, so requests sent through
            // ISyncRequestService reach subscribers obtained through ISyncRequestController.
            container.RegisterType<ISyncRequestService>(() => SyncRequestService.Instance);
            container.RegisterType<ISyncRequestController>(() => SyncRequestService.Instance);

            container.RegisterType<IKindlePublicationAvailabilityService, KindlePublicationAvailabilityService>();
        }
    }
}
