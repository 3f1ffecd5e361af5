using System.Collections.Generic;
using System.IO;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Sends sync items to the server: the session id, a short count, then each item as
	/// AbstractSyncItem writes it (with its dictionary when the protocol carries one).
	/// </summary>
	public class ExportRequest : AbstractAuthRequest
	{
		private readonly List<AbstractSyncItem> items = new List<AbstractSyncItem>();

		public AbstractSyncItem[] Items
		{
			get { return items.ToArray(); }
		}

		public override uint Length
		{
			get
			{
				int len = 32 + 2;
				foreach (var item in items)
				{
					len += item.Length;
				}
				return (uint)len;
			}
		}

		public ExportRequest()
		{
			this.Type = (short)Enums.Commands.EXPORT_REQ;
		}

		internal ExportRequest(BinaryReader reader, bool supportDictionaryInSyncItems)
		{
			base.ReadSessionId(reader);
			short count = reader.ReadInt16();
			for (int i = 0; i < count; i++)
			{
				items.Add(AbstractSyncItem.read(reader, supportDictionaryInSyncItems));
			}
		}

		public void addRange(IEnumerable<AbstractSyncItem> data)
		{
			items.AddRange(data);
		}

		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			base.WriteSessionId(writer);
			writer.Write((short)items.Count);
			foreach (var item in items)
			{
				item.toStream(writer);
			}
			writer.Flush();
		}
	}
}
