/*
 * Attribute that carries one Guid, built as Guid.Empty, from the eleven numeric parts of a GUID,
 * or parsed from a string.
 */
using System;

namespace Ralmetra.Kindle.WinUsb
{
    public class EnumGuidAttribute : Attribute
    {
        public EnumGuidAttribute()
        {
            Guid = Guid.Empty;
        }

        public EnumGuidAttribute(uint a, UInt16 b, UInt16 c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k)
        {
            Guid = new Guid(a, b, c, d, e, f, g, h, i, j, k);
        }

        public EnumGuidAttribute(string guid)
        {
            // A null or malformed string makes the Guid constructor throw, so the attribute fails
            // when it is constructed.
            Guid = new Guid(guid);
        }

        public Guid Guid { get; private set; }
    }
}
