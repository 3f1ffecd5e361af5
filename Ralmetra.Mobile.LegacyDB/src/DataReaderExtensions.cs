using System;
using System.Collections.Generic;
using System.Data;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Typed column reads that return a supplied default for NULL or for columns missing from the
    /// schema, and wrap conversion errors with the column name.
    /// </summary>
    public static class DataReaderExtensions
    {
        public static T GetValue<T>(this IDataReader reader, string column)
        {
            return GetValue(reader, column, default(T));
        }

        public static T GetValue<T>(this IDataReader reader, string columnName, T defaultValue)
        {
            var typetoresolve = typeof(T);
            // GetOrdinal runs before the try block, so an unknown column throws the reader's own
            // exception instead of the wrapped one.
            var index = reader.GetOrdinal(columnName);

            object o = null;

            try
            {
                // Long columns are read with GetInt64 rather than as a boxed value, after checking
                // for NULL first.
                if (typetoresolve == typeof(long) || typetoresolve == typeof(long?))
                {
                    if (reader.IsDBNull(index))
                    {
                        return defaultValue;
                    }

                    o = reader.GetInt64(index);
                }
                else
                {
                    o = reader.GetValue(index);
                }

                return o == DBNull.Value ? defaultValue : SqliteHelpers.GetValue<T>(o);
            }
            catch (Exception ex)
            {
                // The failing raw value and the column name are put into the message; o is still
                // null if the failure came before a value was read.
                throw new Exception($"GetValue<{typetoresolve.Name}>(\"{o}\") for column {columnName} Failed ", ex);
            }
        }

        /// <summary>
        /// Like GetValue, but a NULL gives null; only enum columns return the supplied default on
        /// NULL.
        /// </summary>
        public static T? GetNullableValue<T>(this IDataReader reader, string columnName, T? defaultValue)
            where T : struct
        {
            var typetoresolve = typeof(T);
            var index = reader.GetOrdinal(columnName);

            object o = null;

            try
            {
                if (typetoresolve == typeof(long) || typetoresolve == typeof(long?))
                {
                    if (reader.IsDBNull(index))
                    {
                        // For long columns a NULL returns null, even when a non-null default was
                        // given.
                        return default(T?);
                    }

                    o = reader.GetInt64(index);
                }
                else if (typetoresolve.IsEnum && reader.IsDBNull(index))
                {
                    return defaultValue;
                }
                else
                {
                    o = reader.GetValue(index);
                }

                if (o == null || o == DBNull.Value)
                {
                    return null;
                }

                return SqliteHelpers.GetValue<T>(o);
            }
            catch (Exception ex)
            {
                throw new Exception($"GetValue<{typetoresolve.Name}>(\"{o}\") for column {columnName} Failed ", ex);
            }
        }

        public static T GetValueIfColumnExists<T>(this IDataReader reader, IReadOnlyDictionary<string, int> columns, string columnName)
        {
            return GetValueIfColumnExists(reader, columns, columnName, default(T));
        }

        /// <summary>
        /// Checks the column map first, so older schemas without this column get the default rather
        /// than an exception from GetOrdinal.
        /// </summary>
        public static T GetValueIfColumnExists<T>(this IDataReader reader, IReadOnlyDictionary<string, int> columns, string columnName, T defaultValue)
        {
            if (columns.ContainsKey(columnName))
            {
                return GetValue(reader, columnName, defaultValue);
            }
            else
            {
                return defaultValue;
            }
        }

        public static T? GetValueOrNullIfColumnExists<T>(this IDataReader reader, IReadOnlyDictionary<string, int> columns, string columnName, T? defaultValue)
            where T : struct
        {
            if (columns.ContainsKey(columnName))
            {
                return GetNullableValue(reader, columnName, defaultValue);
            }
            else
            {
                return defaultValue;
            }
        }

        public static T? GetValueOrNullIfColumnExists<T>(this IDataReader reader, IReadOnlyDictionary<string, int> columns, string columnName)
            where T : struct
        {
            return GetValueOrNullIfColumnExists(reader, columns, columnName, default(T?));
        }
    }
}
