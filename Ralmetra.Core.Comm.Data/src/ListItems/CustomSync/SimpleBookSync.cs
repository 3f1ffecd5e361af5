/*
 * Book sync item carrying one optional 64-bit value, limited to the BOOK_RATING and BOOK_LAST_POS
 * types. The value is always written as 8 bytes, with -1 standing for null in both directions, so
 * a stored -1 reads back as null. The SyncItemId constructor does not set a type.
 */
using System;
using System.IO;
using Ralmetra.Core.Comm.Data.Enums;

namespace Ralmetra.Core.Comm.Data.ListItems.CustomSync
{
    public class SimpleBookSync : AbstractBookSyncItem
    {
        public long? Value { get; set; }

        /// <summary>
        /// Uses -1 as the version when none is given.
        /// </summary>
        public SimpleBookSync(long id, CustomSyncType type) : this(id, -1, type)
        {
        }
        public SimpleBookSync(long id, long ver, CustomSyncType type) : base(id, ver)
        {
            setType(type);
        }
        public SimpleBookSync(SyncItemId id) : base(id)
        {

        }
        protected internal SimpleBookSync(BinaryReader reader, CustomSyncType type) : base(reader)
        {
            setType(type);
        }

        /// <summary>
        /// Any other type throws ArgumentException before Type is assigned.
        /// </summary>
        private void setType(CustomSyncType type)
        {
            if (type != CustomSyncType.BOOK_RATING && type != CustomSyncType.BOOK_LAST_POS)
                throw new ArgumentException("Not allowd sync type: " + type.ToString());
            Type = type;
        }

        protected override void readSubclassData(BinaryReader reader)
        {
            Value = reader.ReadInt64();
            if (Value == -1)
                Value = null;
        }

        protected override void writeSubclassData(BinaryWriter writer)
        {
            if (Value.HasValue)
                writer.Write(Value.Value);
            else
                writer.Write((long)-1);

        }

        protected override int DataLength
        {
            get { return 8; }
        }
    }
}
