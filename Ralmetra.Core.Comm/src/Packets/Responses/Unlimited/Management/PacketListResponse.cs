/*
 * Carries the list of subscription packets on offer, each one an UnlPacketData. The list is packed
 * into one item under ManagementData.PACKET_LIST, and a native price list flag is stored under key
 * 0. Packing happens in ToStream just before the base writes the map. Unpacking happens in the
 * reader constructor just after the base has read it.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management {

    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;

    public class PacketListResponse : ACatalogueNewResponse {
        public enum PacketListFields : ushort {
            NativePriceList = 0
        }

        private List<UnlPacketData> packets = new List<UnlPacketData>();

        public PacketListResponse() {
            Type = (short)Enums.Commands.CATALOGUE_UNLMGMT_PACKET_LIST;
        }

        public PacketListResponse(BinaryReader reader) : base(reader) {
            // If the item is missing, the packet list stays empty.
            byte[] rawItemsData = GetItem((ushort)ManagementData.PACKET_LIST);
            if (rawItemsData != null) {
                DeserializeItems(rawItemsData);
            }
        }

        public override void ToStream(BinaryWriter writer) {
            PutItem((ushort)ManagementData.PACKET_LIST, SerializeItems());

            base.ToStream(writer);
        }


        public UnlPacketData[] Items {
            get {
                return packets.ToArray();
            }
        }

        public int ItemCount {
            get {
                return packets.Count;
            }
        }

        /// <summary>
        /// Reads as true when the entry is absent.
        /// </summary>
        public bool NativePriceList {
            get {
                return GetBool(PacketListFields.NativePriceList, true);
            }
            set {
                PutBool(PacketListFields.NativePriceList, value);
            }
        }

        public void Add(UnlPacketData item) {
            packets.Add(item);
        }

        public void AddRange(IEnumerable<UnlPacketData> list) {
            packets.AddRange(list);
        }

        /// <summary>
        /// Layout: an Int32 count, then each packet's bytes in list order. row is typed as
        /// UnlPacketData, so its own ToByteArray runs and packs the packet's rows first.
        /// </summary>
        private byte[] SerializeItems() {
            using (MemoryStream memStream = new MemoryStream()) {
                using (BinaryWriter writer = new BinaryWriter(memStream)) {
                    //amount of items
                    writer.Write(packets.Count);

                    //all the rows serialized
                    foreach (var row in packets) {
                        var serializedPacket = row.ToByteArray();
                        writer.Write(serializedPacket, 0, serializedPacket.Length);
                    }

                    return memStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Each UnlPacketData constructor reads one packet from the shared reader. Entries are read
        /// in order, and each must consume exactly its own bytes.
        /// </summary>
        private void DeserializeItems(byte[] data) {
            using (MemoryStream memStream = new MemoryStream(data)) {
                using (BinaryReader reader = new BinaryReader(memStream)) {
                    int amount = reader.ReadInt32();
                    for (int i = 0; i < amount; i++) {
                        var packet = new UnlPacketData(reader);
                        packets.Add(packet);
                    }
                }
            }
        }
    }
}
