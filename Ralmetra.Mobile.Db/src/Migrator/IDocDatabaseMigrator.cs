/*
 * SQLite migrator variant that adds a check on whether the database has the structure it requires.
 */
using Ralmetra.Mobile.LegacyDB.Migrator;
namespace Ralmetra.Mobile.Db.Migrator
{
	public interface IDocDatabaseMigrator : ISqliteDatabaseMigrator
	{
		bool HasRequiredStructure();
	}
}
