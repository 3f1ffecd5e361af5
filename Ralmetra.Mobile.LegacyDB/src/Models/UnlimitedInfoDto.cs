/*
 * Settable record of unlimited-access status. It holds local and server timestamps,
 * SecondsTillExpiration, an UnlimitedState and UnlimitedError, the packet name and server message,
 * device limits by type, word counters and purchase details, and flags for audio and library
 * access.
 */
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;

namespace Ralmetra.Mobile.LegacyDB.Models
{
    public class UnlimitedInfoDto
    {
        string _hash;

        /// <summary>
        /// Both timestamps are plain long values, and this class applies no unit or conversion to
        /// them.
        /// </summary>
        public long LocalTimestampUtc { get; set; }
        public long ServerTimestampUtc { get; set; }
        public long SecondsTillExpiration { get; set; }
        public UnlimitedState State { get; set; }
        public UnlimitedError ErrorCode { get; set; }
        public string PacketName { get; set; }
        public string ServerErrorMessage { get; set; }
        public string TransferMethod { get; set; }
        /// <summary>
        /// The per-type limits are stored apart from MaxDeviceCount, and nothing here ties them
        /// together or checks their sum.
        /// </summary>
        public int MaxTabletCount { get; set; }
        public int MaxPhoneCount { get; set; }
        public int MaxEinkCount { get; set; }
        public int RecyclesLeft { get; set; }
        /// <summary>
        /// WordsLeft and PurchaseWordLimit are nullable, so null stays apart from a real zero
        /// count.
        /// </summary>
        public int? WordsLeft { get; set; }
        public int? PurchaseWordLimit { get; set; }
        public int AdditionalPurchaseCount { get; set; }
        /// <summary>
        /// SequenceNumber is nullable, so a record can carry no sequence number at all.
        /// </summary>
        public long? SequenceNumber { get; set; }
        public string WordsRefillPriceFormatted { get; set; }
        public int MaxDeviceCount { get; set; }
        public bool WordAutoPurchase { get; set; }
        public bool CanAccessAudio { get; set; }
        public bool CanAccessSingleAudiobook { get; set; }
        public bool IsLibrary { get; set; }
        public string Hash
        {
            set { _hash = value; }
        }
    }
}
