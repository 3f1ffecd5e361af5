/*
 * Identifies a book sync item by a fixed 16-byte key built from two longs. getId packs Id and
 * Version with BitConverter, and InterpretId unpacks the same layout, so both methods and IdLength
 * must stay in step. A Version equal to BOOKS_VERSION (-1) marks the non-paper form reported by
 * IsPaper.
 */
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Data.ListItems.CustomSync
{
    public abstract class AbstractBookSyncItem : AbstractSyncItem
    {
        protected internal const long BOOKS_VERSION = -1L;
        public long Id { get; set; }
        public long Version { get; set; }
        /// <summary>
        /// Example: Version 3 gives true; only Version -1 gives false.
        /// </summary>
        public bool IsPaper => Version != BOOKS_VERSION;

        public AbstractBookSyncItem(long id, long ver)
            : base(false)
        {
            Id = id;
            Version = ver;
        }

        protected AbstractBookSyncItem(BinaryReader reader)
            : base(reader, false)
        {
        }

        public AbstractBookSyncItem(SyncItemId id)
            : base(id, false)
        {
        }

        protected override short IdLength => 16;

        protected override byte[] getId()
        {
            // Id fills bytes 0-7 and Version bytes 8-15, in the machine's byte order, matching the
            // offsets InterpretId reads.
            var idBytes = BitConverter.GetBytes(Id);
            var insBytes = BitConverter.GetBytes(Version);
            var ret = new byte[IdLength];

            Array.Copy(idBytes, ret, idBytes.Length);
            Array.Copy(insBytes, 0, ret, idBytes.Length, insBytes.Length);

            return ret;
        }

        protected override void interpretId(byte[] id)
        {
            var i = InterpretId(id);
            Id = i.Id;
            Version = i.Version;
        }

        public static BookSyncId InterpretId(byte[] id)
        {
            if (id == null)
                throw new ArgumentNullException(nameof(id));

            // Any length but 16 is rejected, so a shorter or longer key throws here instead of
            // decoding shifted values.
            if (id.Length != 16)
                throw new ArgumentException("excepted id length 16, got " + id.Length);

            return new BookSyncId()
            {
                Id = BitConverter.ToInt64(id, 0),
                Version = BitConverter.ToInt64(id, 8)
            };
        }

        public override string ToString()
        {
            return string.Format("type={0}, id={1}, ver={2}, isPaper={3}", Type, Id, Version, IsPaper);
        }
    }
}
