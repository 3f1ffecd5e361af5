/*
 * Acknowledges a purchase with the current balance, the balance after buying and the currency. All
 * three are preformatted strings, written and read in that order.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue {
    using System.IO;

    [System.Obsolete("Replaced by Catalogue.New.BuyAckNewResponse")]
    public class BuyAckResponse : AbstractCatalogueResponse {  
        public string CurrentBalance {
            get;
            set;
        }

        public string BalanceAfter {
            get;
            set;
        }

        /// <summary>
        /// A balance-after value that is missing, empty or starts with a minus sign counts as
        /// insufficient. AccountInfoResponse replaces this with a numeric check.
        /// </summary>
        public virtual bool IsNotEnough {
            get {
                return string.IsNullOrEmpty(BalanceAfter) || BalanceAfter.StartsWith("-");
            }
        }

        public string Currency {
            get;
            set;
        }	

        public override uint Length {
            get {
                // Counts only the three encoded strings.
                return (uint)(getStringLength(CurrentBalance) +        
                          getStringLength(BalanceAfter) +
                          getStringLength(Currency));
            }
            protected set {
                base.Length = value;
            }
        }

        public BuyAckResponse() {
            Type = (short)Enums.Commands.CATALOGUE_DOWNLOAD_GET;
        }

        internal BuyAckResponse(BinaryReader reader) {
            // The read order must stay the same as the write order in ToStream.
            CurrentBalance = ReadString(reader);
            BalanceAfter = ReadString(reader);
            Currency = ReadString(reader);
        }

        public override void ToStream(BinaryWriter writer) {
            base.ToStream(writer);
            writeString(writer, CurrentBalance);
            writeString(writer, BalanceAfter);
            writeString(writer, Currency);
            writer.Flush();
        }
    }
}
