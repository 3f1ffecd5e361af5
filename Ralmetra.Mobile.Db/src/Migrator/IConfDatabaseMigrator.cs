/*
 * SQLite migrator variant that adds a query on whether a user is logged in.
 */
using Ralmetra.Mobile.LegacyDB.Migrator;
namespace Ralmetra.Mobile.Db.Migrator
{
	public interface IConfDatabaseMigrator : ISqliteDatabaseMigrator
	{
		bool IsUserLoggedIn();
	}
}
