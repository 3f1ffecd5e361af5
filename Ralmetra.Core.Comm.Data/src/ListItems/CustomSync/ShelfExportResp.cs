/*
 * Shelf export response keyed by a book-style id and version, with the shelf name string as its
 * only payload. The two-argument constructor passes -1 as the version, and DataLength is just the
 * name's encoded length.
 */
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Data.ListItems.CustomSync
{
    public class ShelfExportResp : AbstractBookSyncItem
    {
        public string ShelfName { get; private set; }

        public ShelfExportResp(long id, string name) : this(id, -1, name)
        {
        }
        public ShelfExportResp(long id, long ver, string name) : base(id, ver)
        {
            ShelfName = name;
            Type = Enums.CustomSyncType.SHELF_EXPORT_RESPONSE;
        }

        public ShelfExportResp(BinaryReader reader) : base(reader)
        {
            Type = Enums.CustomSyncType.SHELF_EXPORT_RESPONSE;
        }

        protected override void readSubclassData(BinaryReader reader)
        {
            ShelfName = readString(reader);
        }

        protected override void writeSubclassData(BinaryWriter writer)
        {
            writeString(writer, ShelfName);
        }

        protected override int DataLength
        {
            get
            {
                return getEncodedStringLength(ShelfName);
            }
        }
    }
}
