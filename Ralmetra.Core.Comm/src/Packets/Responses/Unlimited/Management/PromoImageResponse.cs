/*
 * Describes a promotional image: its URL, its width and height, and where a tap leads, either a
 * book id or a URL. Each property is one entry in the inherited field map under a ManagementData
 * key.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management {

    using System;
    using System.IO;

    using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;

    public sealed class PromoImageResponse : ACatalogueNewResponse {
        private enum PacketFields : ushort {
            PromoImageUrl = ManagementData.PROMO_IMAGE_URL,
            PromoImageWidth = ManagementData.PROMO_IMAGE_WIDTH,
            PromoImageHeight = ManagementData.PROMO_IMAGE_HEIGHT,
            TargetBookId = ManagementData.PROMO_IMAGE_TARGET_SYN_ID,
            TargetUrl = ManagementData.PROMO_IMAGE_TARGET_URL,
        }

        public PromoImageResponse() {
            Type = (short)Enums.Commands.CATALOGUE_UNLMGMT_PROMO_IMAGE;
        }

        public PromoImageResponse(BinaryReader reader) : base(reader) {
        }

        public string ImageUrl {
            get {
                return GetString(PacketFields.PromoImageUrl);
            }
            set {
                PutString(PacketFields.PromoImageUrl, value);
            }
        }

        /// <summary>
        /// Width and height are stored as plain ints. Nothing here checks that they are positive.
        /// </summary>
        public int ImageWidth {
            get {
                return GetInt(PacketFields.PromoImageWidth);
            }
            set {
                PutInt(PacketFields.PromoImageWidth, value);
            }
        }

        public int ImageHeight {
            get {
                return GetInt(PacketFields.PromoImageHeight);
            }
            set {
                PutInt(PacketFields.PromoImageHeight, value);
            }
        }

        public string TargetUrl {
            get {
                return GetString(PacketFields.TargetUrl);
            }
            set {
                PutString(PacketFields.TargetUrl, value);
            }
        }

        /// <summary>
        /// -1 marks "no target" in both directions. The getter turns an absent or -1 entry into
        /// null, and the setter stores -1 for null, so a real book id of -1 cannot be carried.
        /// </summary>
        public long? TargetBookId {
            get {
                long value = GetLong(PacketFields.TargetBookId, -1);
                if (value == -1) {
                    return null;
                }
                else {
                    return value;
                }
            }
            set {
                long targetBookId = value.HasValue ? value.Value : -1;
                PutLong(PacketFields.TargetBookId, targetBookId);
            }
        }
    }
}
