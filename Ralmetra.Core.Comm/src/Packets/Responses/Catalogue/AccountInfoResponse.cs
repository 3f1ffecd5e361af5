/*
 * Extends the purchase acknowledgement with the account money before and after a purchase. When
 * the account is in the loyalty scheme, it also carries a points block and a list of extra point
 * sources. The loyalty block is on the wire only when IsInLoyality is true, and Length, the reader
 * constructor and ToStream all follow that same condition and field order. Helper members use
 * these values to work out how many points must be spent to cover a negative balance, and whether
 * the purchase can go through.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue {
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// One extra-points entry. On the wire it takes 3 bytes: one byte for the source and an Int16
    /// for the points.
    /// </summary>
    public sealed class ExtraPointsInfo {
        public ExtraPointIncome IncomeSource {
            get; 
            set;
        }

        public short ExtraPoints {
            get;
            set;
        }
    }

    [System.Obsolete("Replaces by Catalogue.New.AccountInfoNewResponse")]
    public sealed class AccountInfoResponse : BuyAckResponse {
        /// <summary>
        /// Entries keep insertion order and are written in that order. The same source may appear
        /// more than once.
        /// </summary>
        private readonly List<ExtraPointsInfo> extras = new List<ExtraPointsInfo>();
        public double MoneyCurrent {
            get;
            set;
        }

        public double MoneyAfter {
            get;
            set;
        }

        public bool IsInLoyality {
            get;
            set;
        }

        public int PointsCurrent {
            get;
            set;
        }

        public int PointsToEarn {
            get;
            set;
        }

        public int PointsMaxUse {
            get;
            set;
        }

        public double PointUseValue {
            get;
            set;
        }

        public short CurrencyToPointFactor {
            get;
            set;
        }

        public int ExtraPointsSourceCount {
            get {
                return extras.Count;
            }
        }
        public ExtraPointsInfo[] GetExtraPointsInfo() {
            return extras.ToArray();
        }

        public void addExtraPoints(ExtraPointIncome type, short points) {
            extras.Add(new ExtraPointsInfo { 
                                ExtraPoints = points,
                                IncomeSource = type
            });
        }

        /// <summary>
        /// Sums the entries into an int, so the total can go past the Int16 range of a single
        /// entry.
        /// </summary>
        public int TotalExtraPoints {
            get {
                int result = 0;
                foreach(var p in extras) {
                    result += p.ExtraPoints;
                }

                return result;
            }
        }

        /// <summary>
        /// The fixed 17 bytes are the two doubles and the flag. The loyalty block adds 23 bytes
        /// (three ints, a double, a short and the count byte), plus 3 per extra entry. For example,
        /// two extras give 17 + 23 + 6 = 46 bytes on top of the base length.
        /// </summary>
        public override uint Length {
            get {
                int len = 17;
                if (IsInLoyality) {
                    len += 23;
                    len += extras.Count*3;
                }
                return base.Length + (uint)len;
            }
            protected set {
                base.Length = value;
            }
        }

        /// <summary>
        /// Gives the points needed to bring a negative MoneyAfter back to zero. The debt is rounded
        /// to one decimal, divided by the value of one point and truncated toward zero. For
        /// example, MoneyAfter -2.34 with PointUseValue 0.5 gives 2.3 / 0.5 = 4.6, which becomes 4.
        /// </summary>
        public int MinimumPointsUsed {
            get {
                if (MoneyAfter >= 0 || !IsInLoyality) {
                    return 0;
                }

                return (int)(Math.Round(-1 * MoneyAfter, 1) / PointUseValue);
            }
        }

        /// <summary>
        /// Formats the balance left after spending the given points. It uses the decimal separator
        /// found in BalanceAfter, so BalanceAfter must be set, and pads to at least two decimals;
        /// any further decimals are kept. With a dot separator, d = 12 gives i equal to the length,
        /// so "." and "00" are appended for "12.00". d = -3.5 gives i = 1, so one "0" is appended
        /// for "-3.50".
        /// </summary>
        public string FormatAccountMoneyAfter(int used) {
            double d = MoneyAfter + Math.Round(used * PointUseValue, 2);
            bool balanceAfterContainsComma = BalanceAfter.Contains(",");
            var result = d.ToString();
            if (!balanceAfterContainsComma) {
                result = result.Replace(',', '.');
            }
            else {
                result = result.Replace('.', ',');
            }
            // i counts the digits after the separator. If there is no separator, IndexOf returns
            // -1 and i equals the string length, which the next check catches.
            int i = result.Length - 1 - (balanceAfterContainsComma ? result.IndexOf(',') : result.IndexOf('.'));

            if (i >= result.Length) {
                result += balanceAfterContainsComma ? "," : ".";
                i = 0;
            }

            while (i < 2) {
                result += "0";
                i++;
            }
            return result;
        }

        /// <summary>
        /// Replaces the string-based check with a numeric one. A non-negative balance is always
        /// enough. A negative balance fails outright when there is no loyalty membership or no
        /// points; otherwise it fails only if covering it needs more points than PointsMaxUse
        /// allows.
        /// </summary>
        public override bool IsNotEnough {
            get {
                if (MoneyAfter >= 0) {
                    return false;
                }
                else if (!IsInLoyality || PointsCurrent == 0) {
                    return true;
                }

                return MinimumPointsUsed > PointsMaxUse;
            }
        }

        public AccountInfoResponse() {
            Type = (short)Enums.Commands.CATALOGUE_ACCOUNT_INFO;
        }

        internal AccountInfoResponse(BinaryReader reader) : base(reader) {
            MoneyCurrent = reader.ReadDouble();
            MoneyAfter = reader.ReadDouble();
            IsInLoyality = reader.ReadBoolean();
            if (IsInLoyality) {
                PointsCurrent = reader.ReadInt32();
                PointsToEarn = reader.ReadInt32();
                PointsMaxUse = reader.ReadInt32();
                PointUseValue = reader.ReadDouble();
                CurrencyToPointFactor = reader.ReadInt16();
                // The count is a single byte, so at most 255 entries can be carried.
                int extrasCnt = reader.ReadByte();
                for (int i = 0; i < extrasCnt; i++) {
                    var info = new ExtraPointsInfo();
                    info.IncomeSource = (ExtraPointIncome)reader.ReadByte();
                    info.ExtraPoints = reader.ReadInt16();
                    this.extras.Add(info);
                }
            }
        }

        public override void ToStream(BinaryWriter writer) {
            base.ToStream(writer);
            writer.Write(MoneyCurrent);
            writer.Write(MoneyAfter);
            writer.Write(IsInLoyality);
            if (IsInLoyality) {
                writer.Write(PointsCurrent);
                writer.Write(PointsToEarn);
                writer.Write(PointsMaxUse);
                writer.Write(PointUseValue);
                writer.Write(CurrencyToPointFactor);
                // The count is cast to a byte to match the reader, so the list must stay at or
                // below 255 entries for all of them to be read back.
                writer.Write((byte)extras.Count);
                foreach (var p in this.extras) {
                    writer.Write((byte)p.IncomeSource);
                    writer.Write(p.ExtraPoints);
                }
            }
        }
    }
}
