using System;
using System.Data;
using Ralmetra.Mobile.IoC;
using Mono.Data.Sqlite;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Mobile.LegacyDB
{
	/// <summary>
	/// Thin helpers over Mono.Data.Sqlite; connections are passed around as IDisposable and must
	/// really be SqliteConnection instances.
	/// </summary>
	public static class SqliteHelpers
	{
		private static readonly string ConnString = "Data Source={0};";

		/// <summary>
		/// The caller owns the returned open connection and closes it with Close.
		/// </summary>
		public static IDisposable OpenDb(string path)
		{
			var connectionString = string.Format(ConnString, path);

			var conn = new SqliteConnection(connectionString);
			conn.Open();

			return conn;
		}

		public static void Close(IDisposable conn)
		{
			SqliteConnection dbConnection = GetConnectionOrFailure(conn);
			dbConnection.Close();
		}

		public static bool TableExists(IDisposable conn, string tableName)
		{
			SqliteConnection dbConnection = GetConnectionOrFailure(conn);

			using (var cmd = new SqliteCommand(
				"SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=@name",
                dbConnection))
			{
				cmd.Parameters.AddWithValue("@name", tableName);
				var count = GetValue<int>(cmd.ExecuteScalar());

				return count > 0;
			}
		}

		public static bool HasValue<T>(IDisposable conn, string tableName, string columnName, Func<T, bool> predicate)
		{
			var dbConnection = GetConnectionOrFailure(conn);

			// Checking the column first lets an older schema answer false instead of throwing.
			if (!ColumnExists(conn, tableName, columnName))
				return false;

			// The query reads only the first row.
			using (var cmd = new SqliteCommand("select " + columnName + " from " + tableName, dbConnection))
			using (var result = cmd.ExecuteReader())
			{
				if (!result.Read())
					return false;

				return predicate(result.GetValue<T>(columnName));
			}
		}

		public static bool ColumnExists(IDisposable conn, string tableName, string columnName)
		{
			var dbConnection = GetConnectionOrFailure(conn);

			if (!TableExists(conn, tableName))
				return false;

			using (var cmd = new SqliteCommand(dbConnection))
			{
				cmd.CommandText = "PRAGMA table_info('" + tableName.Replace("'", "''") + "')";
				using (var result = cmd.ExecuteReader())
				{
					while (result.Read())
					{
						if (result.GetValue<string>("name") == columnName)
							return true;
					}
				}
			}

			return false;
		}

		internal static SqliteConnection GetConnectionOrFailure(IDisposable conn)
		{
			if (conn == null)
			{
				throw new ArgumentNullException(nameof(conn));
			}

			var dbConnectionOpt = conn as SqliteConnection;
			// A non-SqliteConnection gives null here; Some over null followed by ValueOrFailure is
			// the failure path.
			return dbConnectionOpt.Some().ValueOrFailure();
		}

		public static T GetValue<T>(object result)
		{
			Type type = typeof(T);

			// SQLite may store booleans as "0" or "1" text, which Convert.ChangeType cannot parse,
			// so those are mapped to "false" or "true".
			if ((type == typeof(bool) || type == typeof(bool?)) && result is string)
			{
				switch ((string)result)
				{
					case "0":
						result = "false";
						break;

					case "1":
						result = "true";
						break;
				}
			}

			if ((type == typeof(double) || type == typeof(double?)) && !string.IsNullOrEmpty(result.ToString()))
			{
				// Parsing uses the invariant culture, so "1.5" reads the same under any device
				// locale.
				if (double.TryParse(result.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var dbl))
				{
					result = dbl;
				}
			}

			if ((type == typeof(float) || type == typeof(float?)) && !string.IsNullOrEmpty(result.ToString()))
			{
				if (float.TryParse(result.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var flt))
				{
					result = flt;
				}
			}

			try
			{
				// Enum names are matched case-insensitively.
				if (type.IsEnum)
				{
					return (T)Enum.Parse(typeof(T), result.ToString(), true);
				}
				else
				{
					return (T)Convert.ChangeType(result, type);
				}
			}
			catch (Exception ex)
			{
				// The wrapping message includes the target type and the raw value.
				throw new Exception(string.Format("GetValue<{0}>(\"{1}\") Failed ", type.Name, result), ex);
			}
		}

		public static Option<T> ReadValue<T>(IDisposable connection, string tableName, string columnName)
		{
			var dbConnection = GetConnectionOrFailure(connection);

			if (!ColumnExists(connection, tableName, columnName))
				return Option.None<T>();

			using (var cmd = new SqliteCommand("select " + columnName + " from " + tableName, dbConnection))
			using (var result = cmd.ExecuteReader())
			{
				if (!result.Read())
					return Option.None<T>();

				// A null value becomes None, as does a missing column or a table with no rows.
				return result.GetValue<T>(columnName).SomeNotNull();
			}
		}
	}
}
