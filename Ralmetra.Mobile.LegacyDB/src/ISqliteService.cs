/*
 * Defines database access through a connection handle: OpenDatabase returns an IDisposable that
 * every other member takes, so callers open first, then query tables, columns or values, and then
 * close.
 */
using System;
using Optional;

namespace Ralmetra.Mobile.LegacyDB
{
    public interface ISqliteService
    {
        IDisposable OpenDatabase(string dbPath);

        bool TableExists(IDisposable connection, string tableName);

        void CloseDatabase(IDisposable connection);

        bool ColumnExists(IDisposable connection, string tableName, string columnName);

        bool HasValue<T>(IDisposable connection, string tableName, string columnName, Func<T, bool> predicate);

        Option<T> ReadValue<T>(IDisposable connection, string tableName, string columnName);
    }
}
