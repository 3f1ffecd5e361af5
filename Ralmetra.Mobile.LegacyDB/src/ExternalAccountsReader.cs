using System;
using System.Collections.Generic;
using System.Reflection;
using Ralmetra.Mobile.LegacyDB.Models;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
	/// <summary>
	/// Rebuilds ExternalAccount objects from key/value entries named "Type/id.Property".
	/// </summary>
	public class ExternalAccountsReader : BaseLegacyDbReader<IEnumerable<ExternalAccount>>
	{
		public override string TableName { get; } = "KVStore";

		protected override IEnumerable<ExternalAccount> Read(SqliteConnection connection)
		{
			return LoadList<ExternalAccount>(connection);
		}

		private List<T> LoadList<T>(SqliteConnection connection) where T : class, IItemWithId, new()
		{
			var list = new List<T>();
			var propertyName = typeof(T).Name + ".{0}";

			// The key "ExternalAccount.List" holds the ids separated by ';'; if that key is absent
			// the result is an empty list.
			var idList = connection.GetKeyValueProperty<string>(TableName, string.Format(propertyName, "List"));
			if (idList == null)
				return list;

			var ids = idList.Split(';');

			foreach (var id in ids)
			{
				// Empty segments, for example from a trailing ';', are skipped.
				if (string.IsNullOrEmpty(id))
					continue;

				var item = Load<T>(connection, id);
				// Items whose Id was not stored are left out of the list.
				if (string.IsNullOrEmpty(item.Id))
					continue;
				list.Add(item);

			}
			return list;
		}

		private T Load<T>(SqliteConnection connection, string id = null) where T : class, new()
		{
			var item = new T();
			var propertyName = typeof(T).Name;

			if (id != null)
				propertyName += "/" + id;

			var propertyFormat = propertyName + ".{0}";
			// Each public instance property maps to one key; only int, bool, string and enum types
			// are supported, and any other type throws.
			foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				object value = null;

				if (property.PropertyType == typeof(int))
				{
					value = connection.GetKeyValueProperty<int>(
						TableName,
						string.Format(propertyFormat, property.Name));
				}
				else if (property.PropertyType == typeof(bool))
				{
					value = connection.GetKeyValueProperty<bool>(
						TableName,
						string.Format(propertyFormat, property.Name));
				}
				else if (property.PropertyType == typeof(string))
				{
					value = connection.GetKeyValueProperty<string>(
						TableName,
						string.Format(propertyFormat, property.Name));
				}
				else if (property.PropertyType.IsEnum)
				{
					// Enums are stored as their integer value.
					value = connection.GetKeyValueProperty<int>(
						TableName,
						string.Format(propertyFormat, property.Name));
				}
				else
				{
					throw new Exception("unsupported property type");
				}

				// Read-only properties are still queried but are never assigned.
				if (property.CanWrite)
					property.SetValue(item, value, null);
			}

			return item;
		}
	}
}
