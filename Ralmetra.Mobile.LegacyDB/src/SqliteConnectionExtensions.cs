using System;
using System.Data;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
    public static class SqliteConnectionExtensions
    {
        /// <summary>
        /// The table name is formatted into the query text, while the key is passed as a bound
        /// parameter.
        /// </summary>
        private static readonly string KeyValueQueryFormat = @"select value from {0} where key = @key";

        public static T? GetNullableKeyValueProperty<T>(this SqliteConnection connection, string tableName, string keyName)
             where T : struct
        {
            string query = string.Format(KeyValueQueryFormat, tableName);
            return connection.GetNullableProperty<T>(query, keyName);
        }

        /// <summary>
        /// A missing key or a NULL value yields default(T), so for value types absent and zero look
        /// the same.
        /// </summary>
        public static T GetKeyValueProperty<T>(this SqliteConnection connection, string tableName, string keyName)
        {
            string query = string.Format(KeyValueQueryFormat, tableName);
            return connection.GetProperty<T>(query, keyName, default(T));
        }

        public static T GetKeyValueProperty<T>(this SqliteConnection connection, string tableName, string keyName, T defaultVal)
        {
            string query = string.Format(KeyValueQueryFormat, tableName);
            return connection.GetProperty(query, keyName, defaultVal);
        }

        private static T GetProperty<T>(this SqliteConnection connection, string query, string keyName, T defaultVal)
        {
            using (var cmd = new SqliteCommand(query, connection))
            {
                cmd.Parameters.AddWithValue("@key", keyName);
                object scalar = cmd.ExecuteScalar();
                // ExecuteScalar returns null when no row matches and DBNull when the column is
                // NULL; both cases take the default.
                if (scalar == null || scalar == DBNull.Value)
                {
                    return defaultVal;
                }

                return SqliteHelpers.GetValue<T>(scalar);
            }
        }

        private static T? GetNullableProperty<T>(this SqliteConnection connection, string query, string keyName)
             where T : struct
        {
            using (var cmd = new SqliteCommand(query, connection))
            {
                cmd.Parameters.AddWithValue("@key", keyName);
                object scalar = cmd.ExecuteScalar();
                if (scalar == null || scalar == DBNull.Value)
                {
                    return null;
                }
                return SqliteHelpers.GetValue<T>(scalar);
            }
        }
    }
}
