using Ralmetra.Mobile.LegacyDB.Migrator;
namespace Ralmetra.Mobile.Db.Migrator
{
	/// <summary>
	/// Migrator for the legacy synchrobook database (audiobook chapters and audio content).
	/// </summary>
	public interface ISynchrobookDatabaseMigrator : ISqliteDatabaseMigrator
	{
	}
}
