using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Response carrying sync items: a short count, then each item as AbstractSyncItem writes it
    /// (with its dictionary when the protocol carries one).
    /// </summary>
    public abstract class AbstractSyncItemsResponse<T> : Packet where T : AbstractSyncItem
    {
        private readonly List<T> items = new List<T>();

        public T[] Items
        {
            get { return items.ToArray(); }
        }

        public override uint Length
        {
            get { return (uint)(2 + items.Sum(i => i.Length)); }
        }

        protected AbstractSyncItemsResponse() { }

        protected AbstractSyncItemsResponse(BinaryReader reader, bool supportDictionaryInSyncItems)
        {
            short count = reader.ReadInt16();
            for (int i = 0; i < count; i++)
            {
                items.Add((T)AbstractSyncItem.read(reader, supportDictionaryInSyncItems));
            }
        }

        public void add(T item)
        {
            items.Add(item);
        }

        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);
            writer.Write((short)items.Count);
            foreach (var item in items)
            {
                item.toStream(writer);
            }
            writer.Flush();
        }
    }
}
