using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Asks the server for items: the session id, a short count, then per item its type byte and
	/// its id. A book is named by its id and version (as BookSync does), a text item by its
	/// unique name.
	/// </summary>
	public class ImportRequest : AbstractAuthRequest
	{
		private readonly List<KeyValuePair<CustomSyncType, SyncItemId>> items = new List<KeyValuePair<CustomSyncType, SyncItemId>>();

		public KeyValuePair<CustomSyncType, SyncItemId>[] Items
		{
			get { return items.ToArray(); }
		}

		public bool NeedsImport
		{
			get { return items.Count > 0; }
		}

		public override uint Length
		{
			get { return (uint)(32 + 2 + items.Sum(i => 1 + i.Value.Length)); }
		}

		public ImportRequest()
		{
			this.Type = (short)Enums.Commands.IMPORT_REQ;
		}

		internal ImportRequest(BinaryReader reader)
		{
			base.ReadSessionId(reader);
			short count = reader.ReadInt16();
			for (int i = 0; i < count; i++)
			{
				var type = (CustomSyncType)reader.ReadByte();
				items.Add(new KeyValuePair<CustomSyncType, SyncItemId>(type, new SyncItemId(reader)));
			}
		}

		public void add(SyncItemId id, CustomSyncType type)
		{
			items.Add(new KeyValuePair<CustomSyncType, SyncItemId>(type, id));
		}

		public void add(BookSyncId book, CustomSyncType type)
		{
			add(new BookSync(book.Id, book.Version).SynchronizationId, type);
		}

		public void add(string uniqueName, CustomSyncType type)
		{
			add(new SyncItemId(Encoding.UTF8.GetBytes(uniqueName), 0L), type);
		}

		public void AddRange(IEnumerable<BookSyncId> books, CustomSyncType type)
		{
			foreach (var book in books)
			{
				add(book, type);
			}
		}

		public void AddRange(IEnumerable<string> uniqueNames, CustomSyncType type)
		{
			foreach (var name in uniqueNames)
			{
				add(name, type);
			}
		}

		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			base.WriteSessionId(writer);
			writer.Write((short)items.Count);
			foreach (var item in items)
			{
				writer.Write((byte)item.Key);
				item.Value.toStream(writer);
			}
			writer.Flush();
		}
	}
}
