/*
 * Sync identifier made of an id byte array and a 64-bit timestamp, serialised as a 16-bit length,
 * the id bytes and then the timestamp. Equality compares only the id bytes and ignores TimeStamp.
 * The hash code is the sum of the id bytes, so equal ids always hash alike.
 */
using System;
using System.IO;


namespace Ralmetra.Core.Comm.Data.ListItems.CustomSync
{
    [Serializable]
    public class SyncItemId
    {
        public short IdLength { get; internal set; }
        public byte[] Id { get; internal set; }
        public long TimeStamp { get; internal set; }

        internal SyncItemId() { }
        public SyncItemId(byte[] id, long ts)
        {
            Id = id;
            IdLength = (short)id.Length;
            TimeStamp = ts;
        }

        public SyncItemId(BinaryReader reader)
        {
            IdLength = reader.ReadInt16();
            Id = reader.ReadBytes(IdLength);
            TimeStamp = reader.ReadInt64();
        }

        public void toStream(BinaryWriter writer)
        {
            writer.Write((short)Id.Length);
            writer.Write(Id);
            writer.Write(TimeStamp);
        }

        /// <summary>
        /// For example, a 16-byte id gives 16 + 2 + 8 = 26 bytes.
        /// </summary>
        public int Length { get { return IdLength + 2 + 8; } }


        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is SyncItemId)) return false;
            var other = obj as SyncItemId;

            // Two ids whose byte arrays are both null compare equal.
            if (other.Id == null){
                return (Id == null);
            }
            if (Id == null) { return (other.Id == null); }

            if (other.Id.Length != Id.Length) return false;
            for (var i = 0; i < Id.Length; i++)
                if (Id[i] != other.Id[i]) return false;
            return true;
        }

        public override int GetHashCode()
        {
            int ret = 0;
            foreach (byte b in Id)
                ret += b;
            return ret;
        }
    }
}
