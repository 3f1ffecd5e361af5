/*
 * Reports a purchase status, sent as a single Int16.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue {
    using System.IO;

    [System.Obsolete("Replaced by Catalogue.New.BuyStatusNewResponse")]
    public class BuyStatusResponse : AbstractCatalogueResponse {
        public BuyStatus Status {
            get;
            set;
        }

        public override uint Length {
            get {
                // Two bytes for the Int16 status. AccountInfoBuyResponse adds its own fields on
                // top of this.
                return 2;
            }
            protected set {
                base.Length = value;
            }
        }

        public BuyStatusResponse() {
            Type = (short)Enums.Commands.CATALOGUE_DOWNLOAD_POST;
        }

        /// <summary>
        /// Reads only the status. Subclasses go on reading from the same reader after it.
        /// </summary>
        public BuyStatusResponse(BinaryReader reader) {
            Status = (BuyStatus)reader.ReadInt16();
        }

        public override void ToStream(BinaryWriter writer) {
            base.ToStream(writer);
            writer.Write((short)Status);
            writer.Flush();
        }
    }
}
