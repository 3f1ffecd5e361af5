/*
 * One text row of a packet description: an optional note under key 1058 and a list of text
 * fragments packed into key 1059. The fragment list is kept outside the map while being edited.
 * ToByteArray packs it before the base serializes, and the reader constructor unpacks it after the
 * map is read.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management {

    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Ralmetra.Core.Comm.Data;

    public class UnlPacketTextRow : SerializableMap {

        private List<UnlPacketTextFragment> fragments = new List<UnlPacketTextFragment>();

        public UnlPacketTextRow() {
        }

        /// <summary>
        /// If key 1059 is absent, the row has no fragments.
        /// </summary>
        public UnlPacketTextRow(BinaryReader br) {
            DeserializeDictionary(br);

            byte[] rawItemsData = this.GetItem((ushort)1059);
            if (rawItemsData != null) {
                DeserializeItems(rawItemsData);
            }
        }

        public string Note {
            get {
                return this.GetString((ushort)1058);
            }
            set {
                this.PutString((ushort)1058, value);
            }
        }

        /// <summary>
        /// Both directions copy, so editing a returned array, or the array passed in, leaves the
        /// row unchanged.
        /// </summary>
        public UnlPacketTextFragment[] TextFragments {
            get {
                return fragments.ToArray();
            }
            set {
                fragments = value.ToList();
            }
        }

        /// <summary>
        /// Hides the base method rather than overriding it. UnlPacketData calls it through an
        /// UnlPacketTextRow reference, so the fragments are packed whenever the parent is
        /// serialized that way.
        /// </summary>
        public new byte[] ToByteArray() {
            PutItem((ushort)1059, SerializeItems());

            return base.ToByteArray();
        }

        /// <summary>
        /// Layout: an Int32 count, then each fragment's map bytes in list order.
        /// </summary>
        private byte[] SerializeItems() {
            using (MemoryStream memStream = new MemoryStream()) {
                using (BinaryWriter writer = new BinaryWriter(memStream)) {
                    //amount of items
                    writer.Write(fragments.Count);

                    //all the fragments serialized
                    foreach (var fragment in fragments) {
                        var serializedPacket = fragment.ToByteArray();
                        writer.Write(serializedPacket, 0, serializedPacket.Length);
                    }

                    return memStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Reads an Int32 count, then that many fragments from the same reader, each consuming only
        /// its own bytes.
        /// </summary>
        private void DeserializeItems(byte[] data) {
            using (MemoryStream memStream = new MemoryStream(data)) {
                using (BinaryReader reader = new BinaryReader(memStream)) {
                    int amount = reader.ReadInt32();
                    for (int i = 0; i < amount; i++) {
                        var packet = new UnlPacketTextFragment(reader);
                        fragments.Add(packet);
                    }
                }
            }
        }
    }
}
