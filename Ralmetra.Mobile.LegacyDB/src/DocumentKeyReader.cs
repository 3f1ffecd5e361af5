using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralmetra.Mobile.LegacyDB.Models.Publications;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
	/// <summary>
	/// Reads per-document key and IV from a table whose name and column names are stored hashed,
	/// and decrypts each value before returning it.
	/// </summary>
	public class DocumentKeyReader : BaseLegacyDbReader<IEnumerable<DocumentKeyDto>>
	{
		public override string TableName => GetTableName();

		/// <summary>
		/// The table name is the hash of "Store" under ComponentOne, so EncryptionTools.Init must
		/// run first or the name cannot be built.
		/// </summary>
		private string GetTableName() => Core.Utils.Encryption.EncryptingStream.hashString("Store", EncryptionTools.ComponentOne);

		private string GetColumnName(string name) => Core.Utils.Encryption.EncryptingStream.hashString(name, EncryptionTools.ComponentOne);

		protected override IEnumerable<DocumentKeyDto> Read(SqliteConnection connection)
		{
			var returnValue = new List<DocumentKeyDto>();

			using (var command = new SqliteCommand("select * from "+TableName, connection))
			{
				using (var reader = command.ExecuteReader())
				{
					// Maps each column name to its ordinal once per query so that rows can be
					// looked up by the hashed column names.
					var fieldNamesToIndices = new ReadOnlyDictionary<string, int>(Enumerable
						.Range(0, reader.FieldCount)
						.ToDictionary(reader.GetName, i => i));

					while (reader.Read())
					{
						var document = new DocumentKeyDto
						{
							RemoteId = GetEncryptedValue<long>(reader.GetValueIfColumnExists<byte[]>(fieldNamesToIndices, GetColumnName("id_doc"))),
							Key = Decrypt(reader.GetValueIfColumnExists<byte[]>(fieldNamesToIndices, GetColumnName("key"))),
							Iv = Decrypt(reader.GetValueIfColumnExists<byte[]>(fieldNamesToIndices, GetColumnName("iv")))
						};

						returnValue.Add(document);
					}
				}
			}

			return returnValue;
		}

		private T GetEncryptedValue<T>(byte[] data)
		{
			// The id is stored as encrypted text; it is decrypted to a string first and only then
			// converted to T.
			var str = DecryptString(data);

			// For a byte[] target the decrypted text is turned back into ASCII bytes instead of
			// being converted as a string.
			if (typeof(T).Equals(typeof(byte[])))
				return SqliteHelpers.GetValue<T>(System.Text.Encoding.ASCII.GetBytes(str));
			return SqliteHelpers.GetValue<T>(str);
		}
		private string DecryptString(byte[] data)
		{
			var componentOne = EncryptionTools.ComponentOne;
			var componentTwo = EncryptionTools.ComponentTwo;
			string str = Core.Utils.Encryption.DecryptingStream.DecryptString(data, componentOne, componentTwo);
			// Re-initializes both component arrays once decryption has finished with them.
			componentOne.Initialize();
			componentTwo.Initialize();
			return str;
		}

		private byte[] Decrypt(byte[] data)
		{
			var componentOne = EncryptionTools.ComponentOne;
			var componentTwo = EncryptionTools.ComponentTwo;
			var str = Core.Utils.Encryption.DecryptingStream.Decrypt(data, componentOne, componentTwo);
			componentOne.Initialize();
			componentTwo.Initialize();
			return str;
		}
	}
}
