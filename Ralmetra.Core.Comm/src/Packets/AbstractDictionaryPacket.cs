using System;
using System.IO;
using Ralmetra.Core.Comm.Data;

namespace Ralmetra.Core.Comm.Packets
{
    /// <summary>
    /// Packet whose body is a SerializableMap: a ushort entry count, then for each entry a ushort
    /// id, an int32 byte length and the bytes. Length is always the size of that body.
    /// </summary>
    public abstract class AbstractDictionaryPacket : Packet
    {
        private readonly SerializableMap map = new SerializableMap();

        protected AbstractDictionaryPacket() { }

        protected AbstractDictionaryPacket(int ver) : base(ver) { }

        /// <summary>
        /// Reads the body only; the factories have read the header already.
        /// </summary>
        protected AbstractDictionaryPacket(BinaryReader input) : this(input, false) { }

        /// <summary>
        /// With readInput the 10-byte header is read first, then the body.
        /// </summary>
        protected AbstractDictionaryPacket(BinaryReader input, bool readInput) : base(input, readInput)
        {
            DeserializeDictionary(input);
        }

        /// <summary>
        /// Copies the header and, from another dictionary packet, its entries.
        /// </summary>
        protected AbstractDictionaryPacket(Packet basePacket) : base(basePacket)
        {
            var other = basePacket as AbstractDictionaryPacket;
            if (other != null)
            {
                map.FromByteArray(other.map.ToByteArray());
            }
        }

        public override uint Length
        {
            get { return (uint)map.ByteLength; }
            protected set { }
        }

        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);
            SerializeDictionary(writer);
            writer.Flush();
        }

        /// <summary>
        /// The body alone (the dictionary), which delimits itself when items are written one
        /// after another.
        /// </summary>
        public byte[] ToByteArray()
        {
            return map.ToByteArray();
        }

        protected internal void SerializeDictionary(BinaryWriter writer)
        {
            map.ToStream(writer);
        }

        protected void DeserializeDictionary(BinaryReader input)
        {
            map.DeserializeDictionary(input);
        }

        protected bool HasItem(ushort id) { return map.HasItem(id); }
        protected void PutItem(ushort id, byte[] data) { map.PutItem(id, data); }
        protected byte[] GetItem(ushort id) { return map.GetItem(id); }

        protected void PutByte(ushort id, byte val) { map.PutByte(id, val); }
        protected byte GetByte(ushort id, byte defaultVal = 0) { return map.GetByte(id, defaultVal); }
        protected void PutShort(ushort id, short val) { map.PutShort(id, val); }
        protected short GetShort(ushort id, short defaultVal = 0) { return map.GetShort(id, defaultVal); }
        protected void PutBool(ushort id, bool val) { map.PutBool(id, val); }
        protected bool GetBool(ushort id, bool defaultVal = false) { return map.GetBool(id, defaultVal); }
        protected void PutInt(ushort id, int val) { map.PutInt(id, val); }
        protected int GetInt(ushort id, int defaultVal = 0) { return map.GetInt(id, defaultVal); }
        protected void PutLong(ushort id, long val) { map.PutLong(id, val); }
        protected long GetLong(ushort id, long defaultVal = 0) { return map.GetLong(id, defaultVal); }
        protected void PutString(ushort id, string val) { map.PutString(id, val); }
        protected string GetString(ushort id) { return map.GetString(id); }
        protected void PutFloat(ushort id, float val) { map.PutFloat(id, val); }
        protected float GetFloat(ushort id, float defaultVal = 0) { return map.GetFloat(id, defaultVal); }
        protected void PutDouble(ushort id, double val) { map.PutDouble(id, val); }
        protected double GetDouble(ushort id, double defaultVal = 0) { return map.GetDouble(id, defaultVal); }
        protected void PutDecimal(ushort id, decimal val) { map.PutDecimal(id, val); }
        protected decimal GetDecimal(ushort id, decimal defaultVal = 0) { return map.GetDecimal(id, defaultVal); }

        // Subclasses may name their entries with their own enums; the enum value is the id.
        protected void PutShort(Enum id, short val) { PutShort(Convert.ToUInt16(id), val); }
        protected short GetShort(Enum id, short defaultVal = 0) { return GetShort(Convert.ToUInt16(id), defaultVal); }
        protected void PutBool(Enum id, bool val) { PutBool(Convert.ToUInt16(id), val); }
        protected bool GetBool(Enum id, bool defaultVal = false) { return GetBool(Convert.ToUInt16(id), defaultVal); }
        protected void PutInt(Enum id, int val) { PutInt(Convert.ToUInt16(id), val); }
        protected int GetInt(Enum id, int defaultVal = 0) { return GetInt(Convert.ToUInt16(id), defaultVal); }
        protected void PutLong(Enum id, long val) { PutLong(Convert.ToUInt16(id), val); }
        protected long GetLong(Enum id, long defaultVal = 0) { return GetLong(Convert.ToUInt16(id), defaultVal); }
        protected void PutString(Enum id, string val) { PutString(Convert.ToUInt16(id), val); }
        protected string GetString(Enum id) { return GetString(Convert.ToUInt16(id)); }
    }
}
