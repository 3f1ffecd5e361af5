/*
 * Reports the result of a recycle request: how many recycles remain and the outcome, with the
 * outcome enum stored as a short.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management {
    using System.IO;

    using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;

    public sealed class RecycleResponse : ACatalogueNewResponse {
        private enum PacketFields : ushort {
            RecyclesLeft = ManagementData.RECYCLES_LEFT,
            RecyclesStatus = ManagementData.RECYCLE_STATUS,
        }

        public RecycleResponse() {
            Type = (short)Enums.Commands.CATALOGUE_UNLMGMT_RECYCLE;
        }

        public RecycleResponse(BinaryReader reader) : base(reader) {
        }

        public int RecyclesLeft {
            get {
                return GetInt(PacketFields.RecyclesLeft);
            }
            set {
                PutInt(PacketFields.RecyclesLeft, value);
            }
        }

        /// <summary>
        /// The outcome is cast through short both ways, so RecycleRequestOutcome values must fit in
        /// 16 bits.
        /// </summary>
        public RecycleRequestOutcome Status {
            get {
                return (RecycleRequestOutcome)GetShort(PacketFields.RecyclesStatus);
            }
            set {
                PutShort(PacketFields.RecyclesStatus, (short)value);
            }
        }
    }
}
