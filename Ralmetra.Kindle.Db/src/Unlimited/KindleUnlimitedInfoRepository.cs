/*
 * Maintains a single KindleUnlimitedInfo row under key 1 that holds the state from the latest
 * unlimited response. Reads go through GetCurrentKindleUnlimitedInfo, which calls Reset to create
 * a default row when none is found. Update(AbstractUnlimitedResponse) copies each response field
 * onto that row inside Write, and stamps the local time. Reset either overwrites the stored fields
 * with those of a new object or, when no row exists, writes the new object.
 */
using System;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Unlimited.Models;
using Optional;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Kindle.Db.Unlimited
{
    internal class KindleUnlimitedInfoRepository : KindleRealmRepository, IKindleUnlimitedInfoRepository
    {
        public KindleUnlimitedInfoRepository(Realm realm)
            : base(realm)
        {
        }

        public IKindleUnlimitedInfo GetCurrent()
        {
            return GetCurrentKindleUnlimitedInfo();
        }

        /// <summary>
        /// When the first lookup finds nothing, Reset writes a default row and the lookup runs
        /// again. ValueOrFailure then unwraps the result and throws only if that second lookup also
        /// finds nothing.
        /// </summary>
        private KindleUnlimitedInfo GetCurrentKindleUnlimitedInfo()
        {
            return GetUnlimitedInfoFromDatabase()
                .Else(() =>
                {
                    Reset();
                    return (GetUnlimitedInfoFromDatabase());
                })
                .ValueOrFailure();
        }

        private Option<KindleUnlimitedInfo> GetUnlimitedInfoFromDatabase()
        {
            return Realm.FindOrNone<KindleUnlimitedInfo>(1);
        }

        /// <summary>
        /// Replaces the stored values with the defaults of a freshly constructed
        /// KindleUnlimitedInfo.
        /// </summary>
        public void Reset()
        {
            KindleUnlimitedInfo kindleUnlimitedInfo = new KindleUnlimitedInfo();
            Update(kindleUnlimitedInfo);
        }

        /// <summary>
        /// With an existing row, every field is copied onto that managed object inside Write, so
        /// the stored row itself is updated in place. With no row, the passed object is written
        /// through UpdateInTransaction instead.
        /// </summary>
        private void Update(KindleUnlimitedInfo unlimitedInfo)
        {
            GetUnlimitedInfoFromDatabase()
                .Match(currentUnlimitedInfo => Write(() =>
                {
                    currentUnlimitedInfo.ErrorCodeValue = unlimitedInfo.ErrorCodeValue;
                    currentUnlimitedInfo.StateValue = unlimitedInfo.StateValue;
                    currentUnlimitedInfo.PacketNameValue = unlimitedInfo.PacketNameValue;
                    currentUnlimitedInfo.MaxKindleCount = unlimitedInfo.MaxKindleCount;
                    currentUnlimitedInfo.RecyclesLeft = unlimitedInfo.RecyclesLeft;
                    currentUnlimitedInfo.SequenceNumberValue = unlimitedInfo.SequenceNumberValue;
                    currentUnlimitedInfo.ServerErrorMessageValue = unlimitedInfo.ServerErrorMessageValue;
                    currentUnlimitedInfo.TransferMethodValue = unlimitedInfo.TransferMethodValue;
                    currentUnlimitedInfo.LocalTimestampUtc = unlimitedInfo.LocalTimestampUtc;
                    currentUnlimitedInfo.ServerTimestampUtc = unlimitedInfo.ServerTimestampUtc;
                    currentUnlimitedInfo.SecondsTillExpiration = unlimitedInfo.SecondsTillExpiration;
                    currentUnlimitedInfo.IsLibrary = unlimitedInfo.IsLibrary;
                    currentUnlimitedInfo.MaxAllowedDownloadsValue = unlimitedInfo.MaxAllowedDownloadsValue;
                    currentUnlimitedInfo.DownloadsLeftValue = unlimitedInfo.DownloadsLeftValue;
                }),
                    () => Realm.UpdateInTransaction(unlimitedInfo));
        }

        public void Update(AbstractUnlimitedResponse unlimitedResponse)
        {
            if (unlimitedResponse == null)
            {
                throw new ArgumentNullException("unlimitedResponse");
            }

            // The current row is fetched inside the write, so on first use the default row is
            // created before any fields are set.
            Write(() =>
            {
                KindleUnlimitedInfo currentKindleUnlimitedInfo = GetCurrentKindleUnlimitedInfo();
                // Enum values are stored as ints, and the server timestamp is cast to
                // DateTimeOffset. LocalTimestampUtc records when this response was applied on the
                // device, not the server's time.
                currentKindleUnlimitedInfo.ErrorCodeValue = (int) unlimitedResponse.ErrorCode;
                currentKindleUnlimitedInfo.StateValue = (int) unlimitedResponse.State;
                currentKindleUnlimitedInfo.PacketNameValue = unlimitedResponse.UnlimitedPacketName;
                currentKindleUnlimitedInfo.MaxKindleCount = unlimitedResponse.MaxAllowedKindle;
                currentKindleUnlimitedInfo.RecyclesLeft = unlimitedResponse.UnlimitedRecyclesLeft;
                currentKindleUnlimitedInfo.SequenceNumberValue = unlimitedResponse.SequenceNumber;
                currentKindleUnlimitedInfo.ServerErrorMessageValue = unlimitedResponse.ServerMessage;
                currentKindleUnlimitedInfo.TransferMethodValue = unlimitedResponse.UnlimitedTransferMethod;
                currentKindleUnlimitedInfo.LocalTimestampUtc = DateTimeOffset.UtcNow;
                currentKindleUnlimitedInfo.ServerTimestampUtc = (DateTimeOffset) unlimitedResponse.ServerTimestampUtc;
                currentKindleUnlimitedInfo.SecondsTillExpiration = unlimitedResponse.SecondsTillStateExpires;
                currentKindleUnlimitedInfo.IsLibrary = unlimitedResponse.IsLibrary;
                currentKindleUnlimitedInfo.MaxAllowedDownloadsValue = unlimitedResponse.MaxAllowedDownloads;
                currentKindleUnlimitedInfo.DownloadsLeftValue = unlimitedResponse.DownloadsLeft;
            });
        }
    }
}
