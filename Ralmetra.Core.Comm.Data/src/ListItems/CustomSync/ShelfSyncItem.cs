/*
 * Shelf sync item holding an optional new name and a list of book ids with versions, tagged as
 * CustomSyncType.SHELF. When not removed, the payload is a removed flag, the name, a 16-bit count
 * and one 16-byte (id, version) pair per book. dataLen grows by 16 for each added book, so
 * DataLength is computed without walking the list.
 */
using System.Collections.Generic;
using System.IO;
using Ralmetra.Core.Comm.Data.Enums;

namespace Ralmetra.Core.Comm.Data.ListItems.CustomSync
{
    public class ShelfSyncItem : AbstractGuidSyncItem
    {
        private List<BookSyncId> items = new List<BookSyncId>();
        /// <summary>
        /// dataLen only ever grows, by 16 bytes (two longs) on each addItem call.
        /// </summary>
        private int dataLen;

        public string NewName { get; set; }

        public bool IsRenamed
        {
            // An empty string counts as not renamed, the same as null.
            get { return !string.IsNullOrEmpty(NewName); }
        }

        public short ItemCount
        {
            get { return (short) items.Count; }
        }

        public BookSyncId[] Items
        {
            get { return items.ToArray(); }
        }

        public ShelfSyncItem(string name) : base(name, false)
        {
            Type = CustomSyncType.SHELF;
        }

        public ShelfSyncItem(SyncItemId id) : base(id, false)
        {
            Type = CustomSyncType.SHELF;
        }

        internal protected ShelfSyncItem(BinaryReader reader) : base(reader, false)
        {
            Type = CustomSyncType.SHELF;
        }

        public void addItem(long id, long ver)
        {
            addItem(new BookSyncId { Version = ver, Id = id });
        }
        public void addItem(BookSyncId book)
        {
            items.Add(book);
            this.dataLen += 16;

        }

        protected override int DataLength
        {
            get
            {
                // For three books when not removed, this gives 48 + 3 (1 flag byte plus 2 count
                // bytes) plus the encoded length of NewName; a removed shelf counts only its flag
                // byte.
                return Removed ? 1 : dataLen + 3 + getEncodedStringLength(NewName);
            }
        }

        protected override void readSubclassData(BinaryReader reader)
        {
            Removed = reader.ReadBoolean();
            if (Removed) return;
            NewName = readString(reader);
            short count = reader.ReadInt16();
            for (var i = 0; i < count; i++)
            {
                // C# evaluates arguments left to right, so the first long becomes Id and the
                // second Version, matching the write order.
                addItem(reader.ReadInt64(), reader.ReadInt64());
            }
        }

        protected override void writeSubclassData(BinaryWriter writer)
        {
            writer.Write(Removed);
            if (Removed) return;
            
            writeString(writer, NewName);
            // The count goes out as a 16-bit short.
            writer.Write(ItemCount);
            foreach (BookSyncId id in items)
            {
                writer.Write(id.Id);
                writer.Write(id.Version);
            }
        }
    }
}
