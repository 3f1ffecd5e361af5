using System;
using System.Collections.Generic;

namespace Ralmetra.Mobile.AudioPlayer.TableOfContent
{
    /// <summary>
    /// Declared in the TableOfContent namespace, so callers import that namespace.
    /// </summary>
    public interface ISqliteRepository
    {
        void Insert<T>(T data);

        void Update<T>(T data);
        void UpdateAll<T>(IEnumerable<T> data);

        void Clear<T>();
        /// <summary>
        /// Runs the query on an SQLite connection and returns its result.
        /// </summary>
        T Get<T>(Func<SQLite.SQLiteConnection, T> query);
    }
}
