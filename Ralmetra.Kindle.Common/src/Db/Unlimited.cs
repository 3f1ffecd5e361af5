using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;

namespace Ralmetra.Kindle.Common.Db
{
    /// <summary>
    /// The user's plan as the server last reported it. Save signs the record with an HMAC under the
    /// key from IDbSecurity, and IsValid checks it, so a plan edited in the database file no longer
    /// counts.
    /// </summary>
    public sealed class Unlimited
    {
        [JsonIgnore]
        private byte[] _key;

        [JsonConstructor]
        private Unlimited()
        {
        }

        public Unlimited(byte[] key)
        {
            _key = key ?? throw new ArgumentNullException(nameof(key));
        }

        public DateTime LocalTimestampUtc { get; set; }
        public DateTime ServerTimestampUtc { get; set; }
        public long SecondsTillExpiration { get; set; }
        public UnlimitedState State { get; set; }
        public UnlimitedError ErrorCode { get; set; }
        public string ServerErrorMessage { get; set; }
        public string PacketName { get; set; }
        public string TransferMethod { get; set; }
        public int MaxEinkCount { get; set; }
        public int MaxSmartphoneCount { get; set; }
        public int MaxTabletCount { get; set; }
        public int MaxKindleCount { get; set; }
        public int RecyclesLeft { get; set; }
        public int? MaxDownloadsPerMonth { get; set; }
        public int? DownloadsLeft { get; set; }
        public int? WordsLeft { get; set; }
        public int? PurchaseWordLimit { get; set; }
        public int AdditionalPurchaseCount { get; set; }
        public string WordsRefillPriceFormatted { get; set; }
        public int MaxDeviceCount { get; set; }
        public bool WordAutoPurchase { get; set; }
        public bool CanAccessAudio { get; set; }
        public string Hash { get; set; }

        /// <summary>When the reported state ends: the local time of the report plus the seconds it gave.</summary>
        [JsonIgnore]
        public DateTime LocalExpirationTime => LocalTimestampUtc.AddSeconds(SecondsTillExpiration);

        /// <summary>A record read from the file has no key until the program hands it one.</summary>
        public void EnsureHmacKey(byte[] key)
        {
            _key ??= key ?? throw new ArgumentNullException(nameof(key));
        }

        public void Save()
        {
            Hash = CalculateHash(_key ?? throw new InvalidOperationException("no HMAC key"));
        }

        public bool IsValid(byte[] key)
        {
            return Hash != null && Hash == CalculateHash(key);
        }

        private string CalculateHash(byte[] key)
        {
            var text = new StringBuilder()
                .Append(LocalTimestampUtc.Ticks).Append('|')
                .Append(ServerTimestampUtc.Ticks).Append('|')
                .Append(SecondsTillExpiration).Append('|')
                .Append(State).Append('|')
                .Append(ErrorCode).Append('|')
                .Append(PacketName).Append('|')
                .Append(TransferMethod).Append('|')
                .Append(MaxKindleCount).Append('|')
                .Append(RecyclesLeft).Append('|')
                .Append(MaxDownloadsPerMonth).Append('|')
                .Append(DownloadsLeft)
                .ToString();
            using (var hmac = new HMACSHA256(key))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }
    }
}
