/*
 * Keeps one UnlimitedInfo record in Realm, always addressed by UnlimitedConst.InfoKeyValue, and
 * treats it as the single current state. Reads go through GetCurrentUnlimitedState, which creates
 * a default record via Reset when none exists, so callers never see an empty result. Three paths
 * change the record. ImportLegacyData keeps only the newest legacy DTO,
 * Update(AbstractUnlimitedResponse) overwrites fields from a server response, and
 * UpdateReferralUrl sets the referral URL. The protected Update merges into the stored object when
 * it exists and inserts the given object otherwise. RemoveAllData deletes and then recreates the
 * default record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.LegacyDB.Models;
using Optional;
using Optional.Unsafe;
using Realms;
using static Ralmetra.Core.Utils.Client.Extensions.EnumerableExtensions;

namespace Ralmetra.Mobile.Db.Unlimited
{
    public static class UnlimitedConst
    {
        /// <summary>
        /// Primary key of the one stored UnlimitedInfo row; every lookup and the upsert in Update
        /// use this value.
        /// </summary>
        public const int InfoKeyValue = 1;
    }

    /// <summary>
    /// The constructor binds the repository to one Realm; all reads and writes below go through
    /// that instance.
    /// </summary>
    internal class UnlimitedInfoRepository : RealmRepository, IUnlimitedInfoRepository, IRealmRepository, IUnlimitedInfoImportRepository
    {
        public UnlimitedInfoRepository(Realm realm) : base(realm)
        {
        }

        /// <summary>
        /// Throws on null and returns without writing when the sequence is empty.
        /// </summary>
        public void ImportLegacyData(IEnumerable<UnlimitedInfoDto> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Materialized once because both the emptiness check and the ordering enumerate the
            // sequence.
            var unlimitedInfoDtos = data.ToList();
            if (unlimitedInfoDtos.IsEmpty())
            {
                return;
            }

            // Only the DTO with the largest ServerTimestampUtc is kept. For example, with
            // timestamps 100 and 250 the one with 250 is stored. OrderByDescending is stable, so
            // on a tie the earlier DTO in input order wins.
            var info = unlimitedInfoDtos.OrderByDescending(v => v.ServerTimestampUtc).First();

            // The DTO timestamps are tick counts, read as UTC DateTimes and wrapped in
            // DateTimeOffset. CollectionFilterValue is not set here, so Update writes the model's
            // default for it.
            var unlimitedInfo = new Models.UnlimitedInfo
            {
                LocalTimestampUtc = new DateTimeOffset(new DateTime(info.LocalTimestampUtc, DateTimeKind.Utc)),
                ServerTimestampUtc = new DateTimeOffset(new DateTime(info.ServerTimestampUtc, DateTimeKind.Utc)),
                SecondsTillExpiration = info.SecondsTillExpiration,
                StateValue = (int)info.State,
                ErrorCodeValue = (int)info.ErrorCode,
                ServerErrorMessageValue = info.ServerErrorMessage,
                PacketNameValue = info.PacketName,
                TransferMethodValue = info.TransferMethod,
                MaxTabletCount = info.MaxTabletCount,
                MaxPhoneCount = info.MaxPhoneCount,
                MaxEinkCount = info.MaxEinkCount,
                RecyclesLeft = info.RecyclesLeft,
                WordsLeftValue = info.WordsLeft,
                PurchaseWordLimitValue = info.PurchaseWordLimit,
                AdditionalPurchaseCount = info.AdditionalPurchaseCount,
                SequenceNumberValue = info.SequenceNumber,
                WordsRefillPriceFormattedValue = info.WordsRefillPriceFormatted,
                MaxDeviceCount = info.MaxDeviceCount,
                WordAutoPurchase = info.WordAutoPurchase,
                CanAccessAudio = info.CanAccessAudio,
                CanAccessSingleAudiobook = info.CanAccessSingleAudiobook,
                IsLibrary = info.IsLibrary
            };

            Update(unlimitedInfo);
        }

        /// <summary>
        /// Creates the row on demand: if the key lookup finds nothing, Reset stores a default
        /// object and the lookup is repeated. ValueOrFailure throws if that second lookup still
        /// finds no row under the key.
        /// </summary>
        private Models.UnlimitedInfo GetCurrentUnlimitedState()
        {
            Option<Models.UnlimitedInfo> currentData = Realm.FindOrNone<Models.UnlimitedInfo>(UnlimitedConst.InfoKeyValue);

            if (currentData.HasValue)
            {
                return currentData.ValueOrFailure();
            }

            Reset();

            return Realm.FindOrNone<Models.UnlimitedInfo>(UnlimitedConst.InfoKeyValue).ValueOrFailure();
        }

        /// <summary>
        /// Returns the Realm-backed object itself, typed as the read-only interface.
        /// </summary>
        public IUnlimitedInfo GetCurrent()
        {
            return GetCurrentUnlimitedState();
        }

        /// <summary>
        /// If the row exists, its fields are overwritten with those of a freshly constructed model.
        /// IsInLastAgreementPeriod and ReferralUrlValue are not copied by Update, so they keep
        /// their stored values.
        /// </summary>
        public void Reset()
        {
            var data = new Models.UnlimitedInfo();
            Update(data);
        }

        /// <summary>
        /// When a row exists, its fields are copied inside a write transaction, so the existing
        /// managed object keeps its identity. When none exists, data itself is persisted through
        /// UpdateInTransaction.
        /// </summary>
        protected void Update(Models.UnlimitedInfo data)
        {
            Realm
                .FindOrNone<Models.UnlimitedInfo>(UnlimitedConst.InfoKeyValue)
                .Match(current => Write(() =>
                    {
                        current.LocalTimestampUtc = data.LocalTimestampUtc;
                        current.ServerTimestampUtc = data.ServerTimestampUtc;
                        current.SecondsTillExpiration = data.SecondsTillExpiration;
                        current.StateValue = data.StateValue;
                        current.ErrorCodeValue = data.ErrorCodeValue;
                        current.ServerErrorMessageValue = data.ServerErrorMessageValue;

                        if (current.PacketNameValue != data.PacketNameValue)
                        {
                            current.PacketNameValue = data.PacketNameValue;
                        }

                        current.TransferMethodValue = data.TransferMethodValue;
                        current.MaxTabletCount = data.MaxTabletCount;
                        current.MaxPhoneCount = data.MaxPhoneCount;
                        current.MaxEinkCount = data.MaxEinkCount;
                        current.RecyclesLeft = data.RecyclesLeft;
                        current.WordsLeftValue = data.WordsLeftValue;
                        current.PurchaseWordLimitValue = data.PurchaseWordLimitValue;
                        current.AdditionalPurchaseCount = data.AdditionalPurchaseCount;
                        current.SequenceNumberValue = data.SequenceNumberValue;
                        current.WordsRefillPriceFormattedValue = data.WordsRefillPriceFormattedValue;
                        current.MaxDeviceCount = data.MaxDeviceCount;
                        current.WordAutoPurchase = data.WordAutoPurchase;
                        current.CanAccessSingleAudiobook = data.CanAccessSingleAudiobook;
                        current.CanAccessAudio = data.CanAccessAudio;
                        current.IsLibrary = data.IsLibrary;
                        current.CollectionFilterValue = data.CollectionFilterValue;
                    }),
                    () =>
                    {
                        Realm.UpdateInTransaction(data);
                    });
        }

        /// <summary>
        /// All changes happen in one Write. The row is fetched, or created, then overwritten from
        /// the response. Unlike the protected Update, this also sets IsInLastAgreementPeriod;
        /// ReferralUrlValue is left as it was.
        /// </summary>
        public void Update(AbstractUnlimitedResponse unlimitedResponse)
        {
            Write(() =>
            {
                Models.UnlimitedInfo unlimitedInfo = GetCurrentUnlimitedState();
                unlimitedInfo.AdditionalPurchaseCount = unlimitedResponse.WordsRefillInCurrentCycle;
                unlimitedInfo.CanAccessAudio = unlimitedResponse.HasAudio;
                unlimitedInfo.CanAccessSingleAudiobook = unlimitedResponse.HasSingleAudio;
                unlimitedInfo.ErrorCodeValue = (int)unlimitedResponse.ErrorCode;
                unlimitedInfo.IsLibrary = unlimitedResponse.IsLibrary;
                // The local timestamp records when the response was applied on this device, not a
                // value from the response.
                unlimitedInfo.LocalTimestampUtc = DateTimeOffset.UtcNow;
                unlimitedInfo.MaxDeviceCount = unlimitedResponse.MaxDeviceCount;
                unlimitedInfo.MaxEinkCount = unlimitedResponse.MaxAllowedEinks;
                unlimitedInfo.MaxPhoneCount = unlimitedResponse.MaxAllowedSmartphones;
                unlimitedInfo.MaxTabletCount = unlimitedResponse.MaxAllowedTablets;

                if (unlimitedInfo.PacketNameValue != unlimitedResponse.UnlimitedPacketName)
                {
                    unlimitedInfo.PacketNameValue = unlimitedResponse.UnlimitedPacketName;
                }

                unlimitedInfo.PurchaseWordLimitValue = unlimitedResponse.WordsPurchaseLimit;
                unlimitedInfo.RecyclesLeft = unlimitedResponse.UnlimitedRecyclesLeft;
                unlimitedInfo.SecondsTillExpiration = unlimitedResponse.SecondsTillStateExpires;
                unlimitedInfo.SequenceNumberValue = unlimitedResponse.SequenceNumber;
                unlimitedInfo.ServerErrorMessageValue = unlimitedResponse.ServerMessage;
                unlimitedInfo.ServerTimestampUtc = unlimitedResponse.ServerTimestampUtc;
                unlimitedInfo.StateValue = (int) unlimitedResponse.State;
                unlimitedInfo.TransferMethodValue = unlimitedResponse.UnlimitedTransferMethod;
                unlimitedInfo.WordAutoPurchase = unlimitedResponse.CanAutoPurchaseWords;
                unlimitedInfo.WordsLeftValue = unlimitedResponse.WordsLeft;
                unlimitedInfo.WordsRefillPriceFormattedValue = unlimitedResponse.WordsRefillPriceFormatted;
                unlimitedInfo.IsInLastAgreementPeriod = unlimitedResponse.IsInLastAgreementPeriod;
                unlimitedInfo.CollectionFilterValue = unlimitedResponse.BrandCollection;
            });
        }

        public void RemoveAllData()
        {
            // Deletes every UnlimitedInfo object in one transaction. The Reset that follows
            // inserts a default row, so GetCurrent still finds a record afterwards.
            Write(Realm.RemoveAll<Models.UnlimitedInfo>);
            Reset();
        }

        /// <summary>
        /// An empty Option stores the default string value, null, in place of any earlier URL.
        /// </summary>
        public void UpdateReferralUrl(Option<string> userReferralUrl)
        {
            Write(() =>
            {
                Models.UnlimitedInfo unlimitedInfo = GetCurrentUnlimitedState();
                unlimitedInfo.ReferralUrlValue = userReferralUrl.ValueOrDefault();
            });
        }
    }
}
