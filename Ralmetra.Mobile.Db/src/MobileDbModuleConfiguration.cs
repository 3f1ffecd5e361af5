/*
 * Registers the mobile database layer's services with the IoC container. Each interface is mapped
 * either to a concrete class for the container to build or to a factory delegate that returns a
 * type's static Instance. Several classes sit behind many interfaces, so callers can depend on a
 * narrow role such as read, write, sync, migration or import while one class implements them all.
 * UnlimitedInfoRepository, for one, takes a Realm as its only constructor argument, which
 * ContainerExtensions.ResolveWithRealm can supply when resolving.
 */
using Ralmetra.Mobile.Db.Audio;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Font;
using Ralmetra.Mobile.Db.Migrator;
using Ralmetra.Mobile.Db.PersonalizedLists;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Publications.Stats;
using Ralmetra.Mobile.Db.Samples;
using Ralmetra.Mobile.Db.Samples.Models;
using Ralmetra.Mobile.Db.Search;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Mobile.Db.TextFragments;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Db
{
    public static class MobileDbModuleConfiguration
    {
        /// <summary>
        /// Every interface below appears in exactly one registration, so each resolution has a
        /// single target.
        /// </summary>
        public static void ConfigureContainer(IContainer container)
        {
            // These are delegates returning the static Instance, so the container never constructs
            // these types itself. A resolution yields whatever Instance returns at that moment.
            container.RegisterType<IRealmFactory>(() => RealmFactory.Instance);
            container.RegisterType<ISettingsReader>(() => SettingsReader.Instance);
            container.RegisterType<ISettingsWriter>(() => SettingsWriter.Instance);

            // PublicationRepository backs eight interfaces, including the generic IReadRepository
            // and IWriteRepository for IPublication. A change to its constructor or to any of
            // these interfaces affects every consumer of all eight. Whether those resolutions
            // share one object is decided by IContainer, not here.
            container.RegisterType<IPublicationRepository, PublicationRepository>();
            container.RegisterType<IPublicationSyncRepository, PublicationRepository>();
            container.RegisterType<IPublicationWriteRepository, PublicationRepository>();
            container.RegisterType<IPublicationMigrationRepository, PublicationRepository>();
            container.RegisterType<IPublicationReactiveRepository, PublicationRepository>();
            container.RegisterType<IWriteRepository<IPublication>, PublicationRepository>();
            container.RegisterType<IReadRepository<IPublication>, PublicationRepository>();
            container.RegisterType<IPublicationRemoveRepository, PublicationRepository>();

            // SampleRepository covers the specific sample role plus generic read and write access
            // to ISample.
            container.RegisterType<ISampleRepository, SampleRepository>();
            container.RegisterType<IRecentSearchPhraseRepository, RecentSearchPhraseRepository>();
            container.RegisterType<IWriteRepository<ISample>, SampleRepository>();
            container.RegisterType<IReadRepository<ISample>, SampleRepository>();

            container.RegisterType<IImportPublicationsRepository, ImportPublicationsRepository>();

            container.RegisterType<ISettingsRepository, SettingsRepository>();

            container.RegisterType<IImportSettingsRepository, ImportSettingsRepository>();

            // The read interface and the legacy-import interface both map to
            // UnlimitedInfoRepository, so imports and normal reads reach the same class and the
            // same single stored row.
            container.RegisterType<IUnlimitedInfoRepository, UnlimitedInfoRepository>();
            container.RegisterType<IUnlimitedInfoImportRepository, UnlimitedInfoRepository>();

            // ShelfRepository is resolved for the plain, write, migration and sync shelf roles.
            container.RegisterType<IShelfRepository, ShelfRepository>();
            container.RegisterType<IShelfWriteRepository, ShelfRepository>();
            container.RegisterType<IMigrationShelvesRepository, ShelfRepository>();
            container.RegisterType<ISyncShelvesRepository, ShelfRepository>();

            container.RegisterType<IBookmarkRepository, BookmarkRepository>();
            // TextFragmentsRepository serves the general, sync and write roles plus generic read
            // access to ITextFragment.
            container.RegisterType<ITextFragmentRepository, TextFragmentsRepository>();
            container.RegisterType<ITextFragmentSyncRepository, TextFragmentsRepository>();
            container.RegisterType<ITextFragmentWriteRepository, TextFragmentsRepository>();
            container.RegisterType<IReadRepository<ITextFragment>, TextFragmentsRepository>();

            container.RegisterType<IQuoteRepository, QuoteRepository>();

            // Audio chapters and audio voices each get a specific repository interface plus the
            // generic read and write interfaces, all mapped to the same class per model.
            container.RegisterType<IAudioChapterRepository, AudioChapterRepository>();
            container.RegisterType<IWriteRepository<IAudioChapter>, AudioChapterRepository>();
            container.RegisterType<IReadRepository<IAudioChapter>, AudioChapterRepository>();
            container.RegisterType<IAudioVoiceRepository, AudioVoiceRepository>();
            container.RegisterType<IWriteRepository<IAudioVoice>, AudioVoiceRepository>();
            container.RegisterType<IReadRepository<IAudioVoice>, AudioVoiceRepository>();

            container.RegisterType<ITimeStatsRepository, TimeStatsRepository>();

            // Each migrator is a concrete-class registration bound only to its own interface.
            container.RegisterType<IConfDatabaseMigrator, ConfDatabaseMigrator>();
            container.RegisterType<IDocDatabaseMigrator, DocDatabaseMigrator>();
            container.RegisterType<ISynchrobookDatabaseMigrator, SynchrobookDatabaseMigrator>();
            container.RegisterType<IStoreDatabaseMigrator, StoreDatabaseMigrator>();

            // Factories, Realm config and the sample file service come from static Instance
            // properties, while FontRepository on the next line is built by the container.
            container.RegisterType<IPublicationFactory>(() => PublicationFactory.Instance);
            container.RegisterType<IShelfFactory>(() => ShelfFactory.Instance);
            container.RegisterType<IRealmConfig>(() => RealmConfig.Instance);
            container.RegisterType<ISampleFileService>(() => SampleFileService.Instance);
            container.RegisterType<IFontRepository, FontRepository>();

            // The controller and service interfaces both resolve to
            // PublicationNotificationService.Instance. Changing only one of the two registrations
            // would split them onto different objects.
            container.RegisterType<IPublicationNotificationController>(() => PublicationNotificationService.Instance);
            container.RegisterType<IPublicationNotificationService>(() => PublicationNotificationService.Instance);

            // Same pairing as for publications: controller and service both come from
            // SampleNotificationService.Instance.
            container.RegisterType<ISampleNotificationController>(() => SampleNotificationService.Instance);
            container.RegisterType<ISampleNotificationService>(() => SampleNotificationService.Instance);

            container.RegisterType<IPersonalizedListsRepository, PersonalizedListsRepository>();
            // Settings notifications follow the same controller/service pairing over one static
            // Instance.
            container.RegisterType<ISettingsNotificationController>(() => SettingsNotificationService.Instance);
            container.RegisterType<ISettingsNotificationService>(() => SettingsNotificationService.Instance);
        }
    }
}
