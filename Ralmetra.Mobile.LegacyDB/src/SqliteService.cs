using System;
using Optional;

namespace Ralmetra.Mobile.LegacyDB
{
	/// <summary>
	/// Process-wide singleton that delegates to SqliteHelpers; it keeps no state of its own.
	/// </summary>
	public class SqliteService : ISqliteService
	{
		/// <summary>
		/// Lazy&lt;T&gt; creates the instance on first access in a thread-safe way.
		/// </summary>
		private static readonly Lazy<ISqliteService> LazyInstance = new Lazy<ISqliteService>(() => new SqliteService());

		public static ISqliteService Instance => LazyInstance.Value;

		private SqliteService()
		{
		}

		public IDisposable OpenDatabase(string dbPath)
		{
			return SqliteHelpers.OpenDb(dbPath);
		}

		public bool TableExists(IDisposable connection, string tableName) => SqliteHelpers.TableExists(connection, tableName);

		public void CloseDatabase(IDisposable connection)
		{
			SqliteHelpers.Close(connection);
		}

		public bool ColumnExists(IDisposable connection, string tableName, string columnName) => SqliteHelpers.ColumnExists(connection, tableName, columnName);

		public bool HasValue<T>(IDisposable connection, string tableName, string columnName, Func<T, bool> predicate) => SqliteHelpers.HasValue(connection, tableName, columnName, predicate);

		public Option<T> ReadValue<T>(IDisposable connection, string tableName, string columnName) => SqliteHelpers.ReadValue<T>(connection, tableName, columnName);
	}
}
