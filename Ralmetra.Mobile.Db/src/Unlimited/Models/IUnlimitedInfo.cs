using Optional.Linq;
using Optional;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Realms;
using System.ComponentModel;
using System;

namespace Ralmetra.Mobile.Db.Unlimited.Models
{
    /// <summary>
    /// The subscription state last reported by the server, stored as one record.
    /// </summary>
    public interface IUnlimitedInfo : INotifyPropertyChanged
    {
        int Id { get; }

        DateTimeOffset LocalTimestampUtc { get; }

        DateTimeOffset ServerTimestampUtc { get; }

        long SecondsTillExpiration { get; }

        int StateValue { get; }

        UnlimitedState State { get; }

        int ErrorCodeValue { get; }

        UnlimitedError ErrorCode { get; }

        string ServerErrorMessageValue { get; }

        Option<string> ServerErrorMessage { get; }

        string PacketNameValue { get; }

        Option<string> PacketName { get; }

        string TransferMethodValue { get; }

        Option<string> TransferMethod { get; }

        int MaxTabletCount { get; }

        int MaxPhoneCount { get; }

        int MaxEinkCount { get; }

        int RecyclesLeft { get; }

        int? WordsLeftValue { get; }

        Option<int> WordsLeft { get; }

        int? PurchaseWordLimitValue { get; }

        Option<int> PurchaseWordLimit { get; }

        int AdditionalPurchaseCount { get; }

        long? SequenceNumberValue { get; }

        Option<long> SequenceNumber { get; }

        string WordsRefillPriceFormattedValue { get; }

        Option<string> WordsRefillPriceFormatted { get; }

        int MaxDeviceCount { get; }

        bool WordAutoPurchase { get; }

        bool CanAccessAudio { get; }

        bool CanAccessSingleAudiobook { get; }

        bool IsLibrary { get; }

        bool CasSendStats { get; }

        Option<string> ReferralUrl { get; }

        long? CollectionFilterValue { get; }

        Option<long> CollectionFilter { get; }

        string ReferralUrlValue { get; }

        DateTimeOffset LocalExpirationTime { get; }

        bool IsInLastAgreementPeriod { get; }

        UnlimitedAccess GetUnlimitedAccess();

        bool CanDownloadUnlimited();

        bool CanReadUnlimited();

        bool CanPurchaseUnlimited();
    }
}
