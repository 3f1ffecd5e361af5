/*
 * Sends a list of banner images inside a keyed-field packet by packing the whole list into one
 * binary item under key 1055. ToStream first stores the packed list, then lets the base class
 * write the map. The reader constructor lets the base read the map, then unpacks that item. If the
 * item is absent, the list stays empty.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management {

    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;

    public class BannerImageListResponse : ACatalogueNewResponse {
        private List<BannerImageData> banners = new List<BannerImageData>();

        public BannerImageListResponse() {
            Type = (short)Enums.Commands.CATALOGUE_UNLMGMT_BANNER_IMAGE_LIST;
        }

        public BannerImageListResponse(BinaryReader reader) : base(reader) {
            byte[] rawItemsData = GetItem(1055);
            if (rawItemsData != null) {
                DeserializeItems(rawItemsData);
            }
        }

        public override void ToStream(BinaryWriter writer) {
            // This must run before base.ToStream so that the current list is part of what the base
            // writes.
            PutItem(1055, SerializeItems());

            base.ToStream(writer);
        }

        /// <summary>
        /// Returns a copy of the list. Changes to the array do not reach the packet.
        /// </summary>
        public BannerImageData[] Items {
            get {
                return banners.ToArray();
            }
        }

        public int ItemCount {
            get {
                return banners.Count;
            }
        }

        public void Add(BannerImageData item) {
            banners.Add(item);
        }

        public void AddRange(IEnumerable<BannerImageData> list) {
            banners.AddRange(list);
        }

        /// <summary>
        /// Blob layout: an Int32 count, then each banner's bytes back to back, with no per-item
        /// length.
        /// </summary>
        private byte[] SerializeItems() {
            using (MemoryStream memStream = new MemoryStream()) {
                using (BinaryWriter writer = new BinaryWriter(memStream)) {
                    //amount of items
                    writer.Write(banners.Count);

                    //all the rows serialized
                    foreach (var banner in banners) {
                        var serializedPacket = banner.ToByteArray();
                        writer.Write(serializedPacket, 0, serializedPacket.Length);
                    }

                    return memStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Each BannerImageData reads from the shared reader, so it must consume exactly its own
        /// bytes for the next one to start in the right place.
        /// </summary>
        private void DeserializeItems(byte[] data) {
            using (MemoryStream memStream = new MemoryStream(data)) {
                using (BinaryReader reader = new BinaryReader(memStream)) {
                    int amount = reader.ReadInt32();
                    for (int i = 0; i < amount; i++) {
                        var banner = new BannerImageData(reader);
                        banners.Add(banner);
                    }
                }
            }
        }
    }
}
