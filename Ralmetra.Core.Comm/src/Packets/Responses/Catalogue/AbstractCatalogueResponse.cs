/*
 * Base class for the older catalogue replies. It gives subclasses the encoded-string length helper
 * they use to total their Length.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue {
    public abstract class AbstractCatalogueResponse : Packet {
        protected int getStringLength(string s) {
            return GetEncodedStringLength(s);
        }
    }
}
