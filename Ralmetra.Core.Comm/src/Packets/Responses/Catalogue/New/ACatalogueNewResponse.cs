/*
 * Lets catalogue response packets read and write fields by CatalogueData key instead of raw ushort
 * ids. Each accessor casts its key to ushort and forwards it to the matching
 * AbstractDictionaryPacket member, so storing and encoding are handled wholly by the base packet;
 * subclasses only choose the key and the value type.
 */
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New
{
    /// <summary>
    /// Typed wrappers that cast CatalogueData keys to the ushort keys of the dictionary packet.
    /// Missing numeric keys read as zero or false.
    /// </summary>
    public abstract class ACatalogueNewResponse : AbstractDictionaryPacket
    {
        #region Ctors

        public ACatalogueNewResponse()
        {
        }

        /// <summary>
        /// The version number is passed unchanged to the base packet.
        /// </summary>
        public ACatalogueNewResponse(int ver) : base(ver)
        {
        }

        /// <summary>
        /// Reading from the stream is done entirely by the base constructor; this type adds no
        /// fields of its own.
        /// </summary>
        public ACatalogueNewResponse(BinaryReader input) : base(input)
        {
        }

        #endregion //Ctors

        protected bool HasItem(CatalogueData id)
        {
            return base.HasItem((ushort)id);
        }

        protected void PutByte(CatalogueData id, byte val)
        {
            base.PutByte((ushort)id, val);
        }

        protected byte GetByte(CatalogueData id)
        {
            return GetByte((ushort)id, 0);
        }

        protected void PutShort(CatalogueData id, short val)
        {
            base.PutShort((ushort)id, val);
        }

        protected short GetShort(CatalogueData id)
        {
            return GetShort((ushort)id, 0);
        }

        protected void PutBool(CatalogueData id, bool val)
        {
            base.PutBool((ushort)id, val);
        }

        protected bool GetBool(CatalogueData id)
        {
            return GetBool((ushort)id, false);
        }

        protected void PutInt(CatalogueData id, int val)
        {
            base.PutInt((ushort)id, val);
        }

        protected int GetInt(CatalogueData id)
        {
            return GetInt((ushort)id, 0);
        }

        protected void PutLong(CatalogueData id, long val)
        {
            base.PutLong((ushort)id, val);
        }

        /// <summary>
        /// This is the only getter whose fallback the caller can set. When no fallback is given it
        /// uses 0, like the other numeric getters.
        /// </summary>
        protected long GetLong(CatalogueData id, long defaultVal = 0)
        {
            return GetLong((ushort)id, defaultVal);
        }

        /// <summary>
        /// Public, unlike the other accessors. Unlike them, it passes no explicit default.
        /// </summary>
        public void PutString(CatalogueData key, string val)
        {
            base.PutString((ushort)key, val);
        }

        public string GetString(CatalogueData key)
        {
            return base.GetString((ushort)key);
        }

        protected void PutFloat(CatalogueData id, float val)
        {
            base.PutFloat((ushort)id, val);
        }

        protected float GetFloat(CatalogueData id)
        {
            return GetFloat((ushort)id, 0.0f);
        }

        protected void PutDouble(CatalogueData id, double val)
        {
            base.PutDouble((ushort)id, val);
        }

        protected double GetDouble(CatalogueData id)
        {
            return GetDouble((ushort)id, 0.0);
        }

        protected void PutDecimal(CatalogueData id, decimal val)
        {
            base.PutDecimal((ushort)id, val);
        }

        protected decimal GetDecimal(CatalogueData id)
        {
            return GetDecimal((ushort)id, 0.0m);
        }

        protected void PutBinary(CatalogueData id, byte[] data)
        {
            // Byte arrays go through the untyped PutItem and GetItem pair rather than a typed Put
            // or Get method.
            PutItem((ushort)id, data);
        }

        protected byte[] GetBinary(CatalogueData id)
        {
            return GetItem((ushort)id);
        }

    }
}
