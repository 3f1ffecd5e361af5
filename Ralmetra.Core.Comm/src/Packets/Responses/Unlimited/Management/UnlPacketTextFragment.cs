/*
 * The innermost level of a packet description: one piece of text plus a display attribute, stored
 * in the map under keys 1060 and 1061.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management {
    using System.IO;

    using Ralmetra.Core.Comm.Data;

    public class UnlPacketTextFragment : SerializableMap {

        public UnlPacketTextFragment() {
        }

        /// <summary>
        /// Sets both values through the property setters, so they go straight into the map.
        /// </summary>
        public UnlPacketTextFragment(string text, TextAttribute attribute = TextAttribute.Normal) {
            this.Text = text;
            this.Attribute = attribute;
        }

        public UnlPacketTextFragment(BinaryReader br) {
            DeserializeDictionary(br);
        }

        public string Text {
            get {
                return this.GetString((ushort)1060);
            }
            set {
                this.PutString((ushort)1060, value);
            }
        }

        /// <summary>
        /// The attribute is stored as an int and reads back as enum value 0 when the key is
        /// missing.
        /// </summary>
        public TextAttribute Attribute {
            get {
                return (TextAttribute)this.GetInt((ushort)1061, 0);
            }
            set {
                this.PutInt((ushort)1061, (int)value);
            }
        }
    }
}
