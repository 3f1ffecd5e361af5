using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db
{
    /// <summary>
    /// Represents database provider, instance for a user.
    /// </summary>
    public interface IDocDb
    {
        /// <summary>
        /// True when the database file was created by this instance.
        /// </summary>
        bool WasCreated { get; }

        void Execute(string sql);
        bool tableExists(string tableName);
        /// <summary>
        /// Used to check the schema before adding columns during upgrades.
        /// </summary>
        bool ColumnExists(string tableName, string columnName);

        /// <summary>
        /// Gets user's encryption key manager.
        /// </summary>
        IKeyStore KeyStore { get; }

        /// <summary>
        /// Gets the sync dates for user database.
        /// </summary>
        ISyncDates SynchronizationDates { get; }

        /// <summary>
        /// Version record of the bundled user manual.
        /// </summary>
        VersionInfo UserManual { get; }

        /// <summary>
        /// Deletes all user data from the database.
        /// </summary>
        void deactivate();
    }
}
