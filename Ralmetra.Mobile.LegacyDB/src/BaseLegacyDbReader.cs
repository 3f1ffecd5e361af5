using System;
using Ralmetra.Mobile.LegacyDB.Migrator;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Shared entry point for legacy readers: checks that the handle it is given is a SQLite
    /// connection, then passes it to the typed Read.
    /// </summary>
    public abstract class BaseLegacyDbReader<T> : ILegacyDbKeyValueReader<T>
    {
        public abstract string TableName { get; }

        public T Read(IDisposable connection)
        {
            // Any IDisposable can be passed in, so the connection is resolved through the helper
            // before querying.
            var sqliteConnection = SqliteHelpers.GetConnectionOrFailure(connection);

            return Read(sqliteConnection);
        }

        protected abstract T Read(SqliteConnection connection);
    }
}
