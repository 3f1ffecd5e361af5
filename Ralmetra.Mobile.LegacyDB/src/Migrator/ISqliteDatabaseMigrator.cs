/*
 * Contract for moving data out of a database file and optionally deleting that file.
 */
namespace Ralmetra.Mobile.LegacyDB.Migrator
{
    public interface ISqliteDatabaseMigrator
    {
        void Migrate(bool removeAfterMigration);

        bool DatabaseExists();

        void RemoveDb();
    }
}
