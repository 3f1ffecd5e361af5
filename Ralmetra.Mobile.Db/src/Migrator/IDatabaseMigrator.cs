/*
 * Migrates the legacy database to Realm and reports progress as an observable stream of
 * MigrationResult values.
 */
using System;
namespace Ralmetra.Mobile.Db.Migrator
{
	public interface IDatabaseMigrator
	{
		IObservable<MigrationResult> MigrateDatabaseToRealm(bool singleAttempt, bool removeLegacyDb);
	}
}
