/*
 * Identifies a sync item by a text name sent as its UTF-8 bytes. Setting UniqueName also stores
 * that name's UTF-8 byte count as IdLength, so IdLength and the length of getId's output agree. A
 * null or empty name gives IdLength 0 and an empty id.
 */
using System.IO;
using System.Text;

namespace Ralmetra.Core.Comm.Data.ListItems.CustomSync
{
    public abstract class AbstractGuidSyncItem : AbstractSyncItem
    {
        private string guid;
        private short idLen;

        public bool Removed { get; set; }

        protected override short IdLength
        {
            get
            {
                return idLen;
            }
        }

        public string UniqueName
        {
            get
            {
                return guid;
            }
            protected set
            {
                guid = value;

                if (string.IsNullOrEmpty(guid))
                {
                    idLen = 0;
                    return;
                }

                // This counts bytes, not characters: a 3-character name with one two-byte
                // character gives 4.
                idLen = (short)Encoding.UTF8.GetByteCount(guid);
            }
        }

        protected override void interpretId(byte[] id)
        {
            // The name goes through the setter so that IdLength is recomputed for the decoded
            // name.
            UniqueName = InterpretId(id);
        }

        protected override byte[] getId()
        {
            if (string.IsNullOrEmpty(UniqueName))
                return new byte[0];

            return Encoding.UTF8.GetBytes(UniqueName);
        }

        public static string InterpretId(byte[] id)
        {
            // Every byte of the array is decoded, which reverses getId.
            return Encoding.UTF8.GetString(id, 0, id.Length);
        }

        public AbstractGuidSyncItem(string guid, bool supportDictionaryInSyncItems = false)
            : base(supportDictionaryInSyncItems)
        {
            // Assigning through the property fills idLen from the start.
            UniqueName = guid;
        }

        public AbstractGuidSyncItem(SyncItemId id, bool supportDictionaryInSyncItems = false)
            : base(id, supportDictionaryInSyncItems)
        {
        }

        protected AbstractGuidSyncItem(BinaryReader reader, bool supportDictionaryInSyncItems = false)
            : base(reader, supportDictionaryInSyncItems)
        {
        }

        public override string ToString()
        {
            return $"type={Type}, guid={UniqueName}";
        }
    }
}
