/*
 * Coordinates the one-off move from the four legacy SQLite databases into Realm and reports the
 * outcome as a MigrationResult. MigrateDatabaseToRealm runs the work as a single-value observable
 * inside a realm from the factory. Guard checks decide whether to migrate at all; the conf, doc,
 * synchrobook and store migrators are resolved against that one realm and then run in that order.
 * Legacy files are optionally deleted on every exit path after the first guard, and any failure
 * wipes the imported data back to defaults.
 */
using System;
using System.Reactive;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.IoC;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Log;

namespace Ralmetra.Mobile.Db.Migrator
{
    public class DatabaseMigrator : IDatabaseMigrator
    {
        private readonly IContainer _container;
        private readonly IPlatformInfo _platformInfo;
        private readonly IRealmFactory _realmFactory;
        private readonly ILogService _logService;

        public DatabaseMigrator(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _platformInfo = _container.Resolve<IPlatformInfo>();
            _realmFactory = _container.Resolve<IRealmFactory>();
            _logService = _container.Resolve<ILogService>();
        }

        /// <summary>
        /// singleAttempt lets an already-migrated store short-circuit; removeLegacyDb controls
        /// whether the old SQLite files are deleted on the way out.
        /// </summary>
        public virtual IObservable<MigrationResult> MigrateDatabaseToRealm(bool singleAttempt, bool removeLegacyDb)
        {
            return ObservableFactory.CreateSingle(() => _realmFactory.WithRealm(realm => Migrate(realm, singleAttempt, removeLegacyDb)));
        }

        private MigrationResult Migrate(Realms.Realm realm, bool singleAttempt, bool removeLegacyDb)
        {
            var settingsRepository = _container.ResolveWithRealm<IImportSettingsRepository>(realm);
            // The earlier-migration flag is honoured only when singleAttempt is true; with false
            // the migration runs again even after a previous run.
            if (settingsRepository.Common.WasDbMigrated && singleAttempt)
            {
                return MigrationResult.NoNeedToMigrate;
            }

            var confMigrator = _container.ResolveWithRealm<IConfDatabaseMigrator>(realm);
            var docMigrator = _container.ResolveWithRealm<IDocDatabaseMigrator>(realm);
            var synchroMigrator = _container.ResolveWithRealm<ISynchrobookDatabaseMigrator>(realm);
            var storeMigrator = _container.ResolveWithRealm<IStoreDatabaseMigrator>(realm);

            // Deletes the files of all four migrators, including the synchrobook and store
            // databases, whose existence is never checked here.
            void RemoveLegacyDb()
            {
                confMigrator.RemoveDb();
                docMigrator.RemoveDb();
                synchroMigrator.RemoveDb();
                storeMigrator.RemoveDb();
            }

            // Both the doc and the conf databases must exist; if either is missing there is
            // nothing useful to import.
            if (!docMigrator.DatabaseExists() || !confMigrator.DatabaseExists())
            {
                if (removeLegacyDb)
                {
                    RemoveLegacyDb();
                }

                return MigrationResult.NoNeedToMigrate;
            }

            if (!confMigrator.IsUserLoggedIn())
            {
                if (removeLegacyDb)
                {
                    RemoveLegacyDb();
                }

                return MigrationResult.NoNeedToMigrate;
            }

            // A doc database without the required column is treated as an old schema, so the user
            // must log in again rather than being reported as having nothing to migrate.
            if (!docMigrator.HasRequiredStructure())
            {
                if (removeLegacyDb)
                {
                    RemoveLegacyDb();
                }

                return MigrationResult.ReLoginRequired;
            }

            try
            {
                // Clears any realm data left by an earlier run before importing, so a repeated run
                // does not stack imports on top of earlier ones.
                DeleteMigratedData(settingsRepository, realm);
                confMigrator.Migrate(removeLegacyDb);
                docMigrator.Migrate(removeLegacyDb);
                synchroMigrator.Migrate(removeLegacyDb);
                storeMigrator.Migrate(removeLegacyDb);
            }
            catch (Exception exc)
            {
                // The catch logs the error and rolls back partial imports by resetting settings
                // and clearing the unlimited-info and publications data. The failure is then
                // reported as ReLoginRequired instead of being rethrown.
                _logService.Report(this, exc, "Error during db migration");
                DeleteMigratedData(settingsRepository, realm);
                if (removeLegacyDb)
                {
                    RemoveLegacyDb();
                }

                // MigrationFinished is called on both the failure and the success path.
                settingsRepository.Common.MigrationFinished();
                return MigrationResult.ReLoginRequired;
            }

            settingsRepository.Common.MigrationFinished();
            return MigrationResult.Success;
        }

        private void DeleteMigratedData(IImportSettingsRepository settingsRepository, Realms.Realm realm)
        {
            settingsRepository.RestoreDefaults(_platformInfo);
            _container.ResolveWithRealm<IUnlimitedInfoImportRepository>(realm).RemoveAllData();
            _container.ResolveWithRealm<IImportPublicationsRepository>(realm).RemoveAllData();
        }
    }
}
