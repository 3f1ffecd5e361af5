/*
 * Serializes access to one SQLite database that holds the AudioTocDto and AudioContentDto tables.
 * The connection is static, so only the first instance opens it and creates the tables, and every
 * later instance reuses it. Each operation runs under the instance's lock, and updates log a
 * warning and rethrow on failure.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using SQLite;

namespace Ralmetra.Mobile.AudioPlayer.TableOfContent
{
    public class SqliteRepository : ISqliteRepository
    {
        private readonly IDatabasePathProvider _databasePathProvider;
        private readonly ILogService _logService;

        private string Tag => GetType().Name;

        public SqliteRepository(IDatabasePathProvider databasePathProvider, ILogService logService)
        {
            _databasePathProvider = databasePathProvider;
            _logService = logService;
            Initialize();
        }

        private static SQLiteConnection _connection;
        private readonly object _connectionLock = new object();

        private void Initialize()
        {
            lock (_connectionLock)
            {
                if (_connection == null)
                {
                    var path = _databasePathProvider.GetDatabasePath();
                    // FullMutex opens the connection in serialized mode, and Create makes the
                    // database file when it does not exist.
                    _connection = new SQLiteConnection(path,
                        SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
                    // CreateTable creates each table only if it is missing, so opening an existing
                    // database keeps its rows.
                    _connection.CreateTable<AudioTocDto>();
                    _connection.CreateTable<AudioContentDto>();
                }
            }
        }

        public void Insert<T>(T data)
        {
            lock (_connectionLock)
            {
                _connection.Insert(data);
            }
        }

        public void Update<T>(T data)
        {
            lock (_connectionLock)
            {
                {
                    try
                    {
                        _connection.Update(data);

                    }
                    catch (Exception e)
                    {
                        // The exception is logged and rethrown, so callers still see the failure.
                        _logService.Warning(Tag, $"Update {nameof(data)} {data} exception {e}");
                        throw;
                    }
                }
            }
        }

        public void UpdateAll<T>(IEnumerable<T> data)
        {
            lock (_connectionLock)
            {
                try
                {
                    _connection.UpdateAll(data);
                }
                catch (Exception e)
                {
                    // As with Update, the failure is logged and rethrown to the caller.
                    _logService.Warning(Tag, $"Update all {nameof(data)} {data} exception {e}");
                    throw;
                }
            }
        }

        public void Clear<T>()
        {
            lock (_connectionLock)
            {
                // Removes every row of the table for T.
                _connection.DeleteAll<T>();
            }
        }

        public T Get<T>(Func<SQLiteConnection, T> query)
        {
            lock (_connectionLock)
            {
                // The whole delegate runs under the lock, so a query should materialize its
                // results inside it.
                return query(_connection);
            }
        }

        public TableQuery<T> Get<T>() where T : new()
        {
            lock (_connectionLock)
            {
                // TableQuery is lazy: only creating it is locked, and it runs later, when the
                // caller enumerates it.
                return _connection.Table<T>();
            }
        }
    }
}
