/*
 * Reports the outcome of a subscription management transaction. It carries the transaction id
 * string, a status stored as a short, a redirect URL and, optionally, the subscriber's current
 * state as a nested LoginUnlimitedResponse. The field keys come from ManagementData constants. The
 * nested response is kept as a byte-array item and rebuilt on every read.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management {
    using System.IO;

    using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;

    public class ManagementTransactionResponse : ACatalogueNewResponse {
        private enum TransactionFields : ushort {
            TransactionGuid = ManagementData.TRAN_GUID,
            TransactionResult = ManagementData.TRAN_STATUS,
            RedirectUrl = ManagementData.REDIRECT_URL,
        }

        public ManagementTransactionResponse() {
            Type = (short)Enums.Commands.CATALOGUE_UNLMGMT_TRANSACTION;
        }

        public ManagementTransactionResponse(BinaryReader reader) : base(reader) {
        }

        public string TransactionGuid {
            get {
                return GetString(TransactionFields.TransactionGuid);
            }
            set {
                PutString(TransactionFields.TransactionGuid, value);
            }
        }

        /// <summary>
        /// The status enum is cast through short both ways, so its values must fit in 16 bits.
        /// </summary>
        public ManagementTransactionStatus TransactionStatus {
            get {
                return (ManagementTransactionStatus)GetShort(TransactionFields.TransactionResult);
            }
            set {
                PutShort(TransactionFields.TransactionResult, (short)value);
            }
        }

        public string RedirectUrl {
            get {
                return GetString(TransactionFields.RedirectUrl);
            }
            set {
                PutString(TransactionFields.RedirectUrl, value);
            }
        }

        /// <summary>
        /// Each get decodes a new LoginUnlimitedResponse from the stored bytes. Changes to the
        /// returned object are not saved until it is assigned back. Returns null when the item is
        /// absent.
        /// </summary>
        public LoginUnlimitedResponse CurrentUnlInfo {
            get {
                var itemBytes = GetItem((ushort)ManagementData.STATE_DATA);

                if (itemBytes == null)
                    return null;

                // The bytes are copied into a new stream and rewound, so the nested reader starts
                // at the first byte.
                using (var auxStream = new MemoryStream()) {
                    auxStream.Write(itemBytes, 0, itemBytes.Length);
                    auxStream.Seek(0, SeekOrigin.Begin);
                    using (var rdr = new BinaryReader(auxStream)) {
                        return new LoginUnlimitedResponse(rdr);
                    }
                }
            }
            // Null is passed straight to PutItem. Otherwise the response is stored in its byte
            // form.
            set {
                if (value == null)
                    PutItem((ushort)ManagementData.STATE_DATA, null);
                else
                    PutItem((ushort)ManagementData.STATE_DATA, value.ToByteArray());
            }
        }

        public override string ToString() {
            return base.ToString();
        }
    }
}
