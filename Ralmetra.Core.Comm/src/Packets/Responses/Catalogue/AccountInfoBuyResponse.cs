/*
 * Extends the purchase status reply with the account's money, points and rank. These fields are
 * appended after the base status in the same order for reading and for writing.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue {
    using System.IO;
    
    [System.Obsolete("Replace by Catalogue.New.AccoubtInfoBuyNewResponse")]
    public sealed class AccountInfoBuyResponse : BuyStatusResponse {
        public double AccountMoney {
            get;
            set;
        }

        public int AccountPoints {
            get;
            set;
        }

        public UserRank Rank {
            get;
            set;
        }

        /// <summary>
        /// Adds 13 bytes for the extra fields: 8 for the double, 4 for the int and 1 for the rank
        /// byte.
        /// </summary>
        public override uint Length {
            get {
                return base.Length + 13;
            }
            protected set {
                base.Length = value;
            }
        }

        public AccountInfoBuyResponse() {
            Type = (short)Enums.Commands.CATALOGUE_BUY_WITH_ACCOUNT_INFO;
        }

        /// <summary>
        /// The base constructor consumes the status first, so these reads must keep the order that
        /// ToStream writes in.
        /// </summary>
        internal AccountInfoBuyResponse(BinaryReader reader) : base(reader) {
            AccountMoney = reader.ReadDouble();
            AccountPoints = reader.ReadInt32();
            Rank = (UserRank)reader.ReadByte();
        }

        public override void ToStream(BinaryWriter writer) {
            base.ToStream(writer);
            writer.Write(AccountMoney);
            writer.Write(AccountPoints);
            // Rank is sent as a single byte, so its enum values must fit in 0 to 255 to read back
            // unchanged.
            writer.Write((byte)Rank);
        }
    }
}
