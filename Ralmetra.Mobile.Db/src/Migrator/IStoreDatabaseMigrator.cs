using Ralmetra.Mobile.LegacyDB.Migrator;
namespace Ralmetra.Mobile.Db.Migrator
{
	/// <summary>
	/// Migrator for the legacy store database (book keys).
	/// </summary>
	public interface IStoreDatabaseMigrator : ISqliteDatabaseMigrator
	{
	}
}
