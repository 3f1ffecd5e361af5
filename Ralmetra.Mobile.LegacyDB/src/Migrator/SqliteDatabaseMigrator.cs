/*
 * Abstract base for migrations from one database file: a subclass supplies DatabasePath and the
 * protected Migrate(), and the public Migrate(bool) runs it only when the file exists, then
 * optionally deletes the file. The two helpers give subclasses typed reads. Each one resolves an
 * ILegacyDbKeyValueReader<T> from the IoC container and opens DatabasePath through ISqliteService.
 * It calls the reader only if the reader's table exists, then closes the connection. Each call
 * opens and closes its own connection, so no connection is shared between reads.
 */
using System;
using System.IO;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.LegacyDB.Migrator
{
    public abstract class SqliteDatabaseMigrator : ISqliteDatabaseMigrator
    {
        protected SqliteDatabaseMigrator(IPlatformInfo platformInfo, ISqliteService sqliteService)
        {
            PlatformInfo = platformInfo;
            SqliteService = sqliteService;
        }

        protected abstract string DatabasePath { get; }

        protected IPlatformInfo PlatformInfo { get; }

        protected ISqliteService SqliteService { get; }

        /// <summary>
        /// Returns None when the reader's table is missing, otherwise Some of whatever the reader
        /// returned.
        /// </summary>
        protected Optional.Option<T> GetLegacyOptionalData<T>()
        {
            var result = Optional.Option.None<T>();
            // The reader is resolved before the connection opens, and its TableName decides which
            // table must exist.
            var reader = IoCContainer.Instance.Resolve<ILegacyDbKeyValueReader<T>>();

            using (var connection = SqliteService.OpenDatabase(DatabasePath))
            {
                if (SqliteService.TableExists(connection, reader.TableName))
                {
                    result = Optional.OptionExtensions.Some<T>(reader.Read(connection));
                }

                // CloseDatabase is called explicitly and the using block then disposes the handle
                // as well; if Read throws, CloseDatabase is skipped and only Dispose runs.
                SqliteService.CloseDatabase(connection);
            }

            return result;
        }

        protected T GetLegacyData<T>(T defaultValue)
            where T : class
        {
            // A null default is refused because it is the fallback both for a missing table and
            // for a null read, which keeps the result from ever being null.
            if (defaultValue == null)
            {
                throw new ArgumentNullException("defaultValue");
            }

            var result = defaultValue;
            var reader = IoCContainer.Instance.Resolve<ILegacyDbKeyValueReader<T>>();


            using (var connection = SqliteService.OpenDatabase(DatabasePath))
            {
                if (SqliteService.TableExists(connection, reader.TableName))
                {
                    // For example, if the table exists but Read returns null, defaultValue is
                    // returned unchanged.
                    result = reader.Read(connection) ?? defaultValue;
                }

                SqliteService.CloseDatabase(connection);
            }

            return result;
        }

        #region ISqliteDatabaseMigrator Members

        public void RemoveDb()
        {
            // A missing file leaves nothing to delete, so the call then does nothing.
            if (DatabaseExists())
            {
                File.Delete(DatabasePath);
            }
        }

        public bool DatabaseExists()
        {
            return File.Exists(DatabasePath);
        }
        
        public void Migrate(bool removeAfterMigration)
        {
            // Without the file, neither the subclass migration nor the removal runs.
            if(!DatabaseExists())
            {
                return;
            }

            Migrate();
            
            // Removal happens only after Migrate() returns, so an exception during migration
            // leaves the file in place.
            if (removeAfterMigration)
            {
                RemoveDb();
            }
        }

        /// <summary>
        /// Subclass hook, reached only through Migrate(bool) after the file was found.
        /// </summary>
        protected abstract void Migrate();
        #endregion
    }
}
