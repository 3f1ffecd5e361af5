/*
 * Describes one subscription packet as a serializable key-value map: name, id, pricing, period,
 * device limits, trial data, image and a list of text rows. Each scalar property reads or writes
 * one numbered key and returns a fixed default (false, 0 or -1) when the key is missing. For the
 * -1 keys, that value stands for "unset". The rows are kept outside the map while being edited.
 * ToByteArray packs them into key 1057 just before serializing, and the reader constructor unpacks
 * that key just after reading the map.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management {

    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Ralmetra.Core.Comm.Data;

    /// <summary>
    /// This is the top of a three-level nesting: packet, then rows under key 1057, then fragments
    /// under key 1059.
    /// </summary>
    public class UnlPacketData : SerializableMap {

        /// <summary>
        /// Working copy of the rows. It is written into the map only when ToByteArray runs.
        /// </summary>
        private List<UnlPacketTextRow> rows = new List<UnlPacketTextRow>();

        public UnlPacketData() {
        }

        /// <summary>
        /// Reads the map from the stream first. Rows are then rebuilt from the packed item if it is
        /// present; otherwise the list stays empty.
        /// </summary>
        public UnlPacketData(BinaryReader br) {
            DeserializeDictionary(br);

            byte[] rawItemsData = this.GetItem((ushort)1057);
            if (rawItemsData != null) {
                DeserializeItems(rawItemsData);
            }
        }

        /// <summary>
        /// Packet name (e.g. Unlimited)
        /// </summary>
        public string PacketName {
            get {
                return this.GetString((ushort)1031);
            }
            set {
                this.PutString((ushort)1031, value);
            }
        }

        public string PacketId {
            get {
                return this.GetString((ushort)1045);
            }
            set {
                this.PutString((ushort)1045, value);
            }
        }

        /// <summary>
        /// Currency of the package cost (e.g. PLN)
        /// </summary>
        public string CurrencySymbol {
            get {
                return this.GetString((ushort)1032);
            }
            set {
                this.PutString((ushort)1032, value);
            }
        }

        /// <summary>
        /// Weather the currency is shown before of after the package cost
        /// </summary>
        public bool IsCurrencyBeforeAmmount {
            get {
                return this.GetBool((ushort)1033, false);
            }
            set {
                this.PutBool((ushort)1033, value);
            }
        }

        /// <summary>
        /// Monthly package fee
        /// </summary>
        public double MonthFee {
            // Both fees read as 0 when their key is missing.
            get {
                return this.GetDouble((ushort)1034, 0);
            }
            set {
                this.PutDouble((ushort)1034, value);
            }
        }

        public double ActivationFee {
            get {
                return this.GetDouble((ushort)1035, 0);
            }
            set {
                this.PutDouble((ushort)1035, value);
            }
        }


        public bool IsActivationFeeRequired {
            get {
                return this.GetBool((ushort)1036, false);
            }
            set {
                this.PutBool((ushort)1036, value);
            }
        }

        /// <summary>
        /// Text showed close to the package name
        /// </summary>
        public string PromoText {
            get {
                return this.GetString((ushort)1026);
            }
            set {
                this.PutString((ushort)1026, value);
            }
        }

        /// <summary>
        /// Period length in months
        /// </summary>
        public int MonthLength {
            // A missing length reads as -1, not 0.
            get {
                return this.GetInt((ushort)1037, -1);
            }
            set {
                this.PutInt((ushort)1037, value);
            }
        }

        /// <summary>
        /// Amount of smartphones allowed to be registered in schema
        /// </summary>
        public int SmartphoneCount {
            // Each device limit reads as -1 when its key is missing, which keeps an unset limit
            // apart from an explicit 0.
            get {
                return this.GetInt((ushort)1039, -1);
            }
            set {
                this.PutInt((ushort)1039, value);
            }
        }

        /// <summary>
        /// Amount of tablets allowed to be registered in schema
        /// </summary>
        public int TabletCount {
            get {
                return this.GetInt((ushort)1040, -1);
            }
            set {
                this.PutInt((ushort)1040, value);
            }
        }

        /// <summary>
        /// URL of graphic image showing the package
        /// </summary>
        public string ImageUrl {
            get {
                return this.GetString((ushort)1024);
            }
            set {
                this.PutString((ushort)1024, value);
            }
        }

        /// <summary>
        /// TrialId reads as -1 when absent. TrialDays, by contrast, defaults to 0.
        /// </summary>
        public long TrialId {
            get {
                return this.GetLong((ushort)1029, -1);
            }
            set {
                this.PutLong((ushort)1029, value);
            }
        }

        /// <summary>
        /// Amount of trial days
        /// </summary>
        public int TrialDays {
            get {
                return this.GetInt((ushort)1028, 0);
            }
            set {
                this.PutInt((ushort)1028, value);
            }
        }

        public long PeriodId {
            get {
                return this.GetLong((ushort)1030, -1);
            }
            set {
                this.PutLong((ushort)1030, value);
            }
        }

        /// <summary>
        /// EinkCount and Win8Count use the same -1 default as the other device counts.
        /// </summary>
        public int EinkCount {
            get {
                return GetInt((ushort)1051, -1);
            }

            set {
                PutInt((ushort)1051, value);
            }
        }

        public int Win8Count {
            get {
                return GetInt((ushort)1052, -1);
            }

            set {
                PutInt((ushort)1052, value);
            }
        }

        public bool IsHighlighted {
            get {
                return GetBool((ushort)1056, false);
            }

            set {
                PutBool((ushort)1056, value);
            }
        }


        /// <summary>
        /// The getter returns a copy, and the setter replaces the list with a copy of the given
        /// array. Later changes to either array therefore do not affect the packet.
        /// </summary>
        public UnlPacketTextRow[] Rows {
            get {
                return rows.ToArray();
            }
            set {
                rows = value.ToList();
            }
        }

        /// <summary>
        /// Declared with new, not override. It packs the rows only when called on an UnlPacketData
        /// reference. A call through a SerializableMap reference goes straight to the base and
        /// leaves key 1057 as it was.
        /// </summary>
        public new byte[] ToByteArray() {
            PutItem((ushort)1057, SerializeItems());

            return base.ToByteArray();
        }

        /// <summary>
        /// Layout: an Int32 count, then each row's bytes back to back.
        /// </summary>
        private byte[] SerializeItems() {
            using (MemoryStream memStream = new MemoryStream()) {
                using (BinaryWriter writer = new BinaryWriter(memStream)) {
                    //amount of items
                    writer.Write(rows.Count);

                    //all the rows serialized
                    foreach (var row in rows) {
                        var serializedPacket = row.ToByteArray();
                        writer.Write(serializedPacket, 0, serializedPacket.Length);
                    }

                    return memStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Rows are read one after another from the same reader, each consuming only its own bytes.
        /// </summary>
        private void DeserializeItems(byte[] data) {
            using (MemoryStream memStream = new MemoryStream(data)) {
                using (BinaryReader reader = new BinaryReader(memStream)) {
                    int amount = reader.ReadInt32();
                    for (int i = 0; i < amount; i++) {
                        var row = new UnlPacketTextRow(reader);
                        rows.Add(row);
                    }
                }
            }
        }
    }
}
