/*
 * Keeps a single persisted subscription record in a Realm database and turns it into an access
 * verdict. Raw storable columns (ints, nullable numbers, strings) are stored without weaver
 * notifications, and typed views such as State, ErrorCode and the Option-wrapped values are
 * computed from them. OnPropertyChanged re-raises a notification for each view when its backing
 * column changes. GetUnlimitedAccess combines the stored state, the saved timestamp plus remaining
 * seconds, the current clock and the last run time from settings into an UnlimitedAccess value.
 * Each Can* check calls it and accepts only some results.
 */
using System;
using PropertyChanged;
using Realms;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Optional;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.IoC;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Optional.Linq;

namespace Ralmetra.Mobile.Db.Unlimited.Models
{
    [Preserve(AllMembers = true)]
    public class UnlimitedInfo : RealmObject, IUnlimitedInfo
    {
        /// <summary>
        /// Default key given to Id, so every instance created without setting Id carries this same
        /// primary key.
        /// </summary>
        public const int UnlimitedInfoId = 1;
        /// <summary>
        /// Held for the whole GetUnlimitedAccess computation; it belongs to this instance, so two
        /// objects for the same row do not share it.
        /// </summary>
        private readonly object _unlimitedLock = new object();
        
        /// <summary>
        /// Resolved from the container on every use rather than cached.
        /// </summary>
        private ILogService Log => IoCContainer.Instance.Resolve<ILogService>();

        [PrimaryKey]
        [DoNotNotify]
        public int Id { get; set; } = UnlimitedInfoId;

        [DoNotNotify]
        public DateTimeOffset LocalTimestampUtc { get; set; } = DateTimeOffset.Now.ToUniversalTime();

        [DoNotNotify]
        public DateTimeOffset ServerTimestampUtc { get; set; }

        [DoNotNotify]
        public long SecondsTillExpiration { get; set; }

        [DoNotNotify]
        public int StateValue { get; set; }

        /// <summary>
        /// Plain cast of the stored integer: a value with no matching member casts without error
        /// and falls to the default branch of GetUnlimitedAccess.
        /// </summary>
        public UnlimitedState State => (UnlimitedState)StateValue;

        [DoNotNotify]
        public int ErrorCodeValue { get; set; }

        public UnlimitedError ErrorCode => (UnlimitedError)ErrorCodeValue;

        [DoNotNotify]
        public string ServerErrorMessageValue { get; set; }

        /// <summary>
        /// Null maps to None, but an empty string becomes Some(""); the same holds for the other
        /// SomeNotNull views.
        /// </summary>
        public Option<string> ServerErrorMessage => ServerErrorMessageValue.SomeNotNull();

        [DoNotNotify]
        public string PacketNameValue { get; set; }

        public Option<string> PacketName => PacketNameValue.SomeNotNull();

        [DoNotNotify]
        public string TransferMethodValue { get; set; }

        public Option<string> TransferMethod => TransferMethodValue.SomeNotNull();

        [DoNotNotify]
        public int MaxTabletCount { get; set; }

        [DoNotNotify]
        public int MaxPhoneCount { get; set; }

        [DoNotNotify]
        public int MaxEinkCount { get; set; }

        [DoNotNotify]
        public int RecyclesLeft { get; set; }

        [DoNotNotify]
        public int? WordsLeftValue { get; set; }

        /// <summary>
        /// Null maps to None; any stored number, including zero, becomes Some.
        /// </summary>
        public Option<int> WordsLeft => WordsLeftValue.ToOption();

        [DoNotNotify]
        public int? PurchaseWordLimitValue { get; set; }

        public Option<int> PurchaseWordLimit => PurchaseWordLimitValue.ToOption();

        [DoNotNotify]
        public int AdditionalPurchaseCount { get; set; }

        [DoNotNotify]
        public long? SequenceNumberValue { get; set; }

        public Option<long> SequenceNumber => SequenceNumberValue.ToOption();

        [DoNotNotify]
        public string WordsRefillPriceFormattedValue { get; set; }

        public Option<string> WordsRefillPriceFormatted => WordsRefillPriceFormattedValue.SomeNotNull();

        [DoNotNotify]
        public int MaxDeviceCount { get; set; }

        /// <summary>
        /// Newly created objects start with this set to true.
        /// </summary>
        [DoNotNotify]
        public bool WordAutoPurchase { get; set; } = true;

        [DoNotNotify]
        public bool CanAccessAudio { get; set; }

        [DoNotNotify]
        public bool CanAccessSingleAudiobook { get; set; }

        [DoNotNotify]
        public bool IsLibrary { get; set; }

        /// <summary>
        /// True for every state except Cancelled and None.
        /// </summary>
        public bool CasSendStats => State != UnlimitedState.Cancelled && State != UnlimitedState.None;

        /// <summary>
        /// Unlike the other string views, this one treats an empty string as absent too.
        /// </summary>
        public Option<string> ReferralUrl => ReferralUrlValue.SomeWhen(s => !string.IsNullOrEmpty(s));

        [DoNotNotify]
        public long? CollectionFilterValue { get; set; }

        public Option<long> CollectionFilter => CollectionFilterValue.ToOption();

        [DoNotNotify]
        public string ReferralUrlValue { get; set; }

        /// <summary>
        /// Maps each backing column to the name of its derived view so bindings on the view
        /// refresh; columns without a view, such as MaxDeviceCount, get only the base notification.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            // The base call runs first, so the column's own notification comes before the derived
            // view's.
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(StateValue):
                    RaisePropertyChanged(nameof(State));
                    break;
                case nameof(ErrorCodeValue):
                    RaisePropertyChanged(nameof(ErrorCode));
                    break;
                case nameof(ServerErrorMessageValue):
                    RaisePropertyChanged(nameof(ServerErrorMessage));
                    break;
                case nameof(PacketNameValue):
                    RaisePropertyChanged(nameof(PacketName));
                    break;
                case nameof(TransferMethodValue):
                    RaisePropertyChanged(nameof(TransferMethod));
                    break;
                case nameof(WordsLeftValue):
                    RaisePropertyChanged(nameof(WordsLeft));
                    break;
                case nameof(PurchaseWordLimitValue):
                    RaisePropertyChanged(nameof(PurchaseWordLimit));
                    break;
                case nameof(SequenceNumberValue):
                    RaisePropertyChanged(nameof(SequenceNumber));
                    break;
                case nameof(WordsRefillPriceFormattedValue):
                    RaisePropertyChanged(nameof(WordsRefillPriceFormatted));
                    break;
                case nameof(ReferralUrlValue):
                    RaisePropertyChanged(nameof(ReferralUrl));
                    break;
                case nameof(CollectionFilterValue):
                    RaisePropertyChanged(nameof(CollectionFilter));
                    break;
            }
        }

        /// <summary>
        /// Example: LocalTimestampUtc 10:00 UTC with SecondsTillExpiration 3600 gives 11:00 UTC.
        /// </summary>
        public DateTimeOffset LocalExpirationTime => LocalTimestampUtc.Add(TimeSpan.FromSeconds(SecondsTillExpiration));

        private DateTimeOffset ServerExpirationTimeUtc => ServerTimestampUtc.Add(TimeSpan.FromSeconds(SecondsTillExpiration));

        [DoNotNotify]
        public bool IsInLastAgreementPeriod { get; set; } = false;


        /// <summary>
        /// lastRunUtc is the previously recorded app run time, or None when settings hold none.
        /// </summary>
        private UnlimitedAccess GetUnlimitedAccess(Option<DateTimeOffset> lastRunUtc)
        {
            lock (_unlimitedLock)
            {
                UnlimitedAccess unlimitedAccess;
                
                switch (State)
                {
                    // These three states revoke access without consulting any clock.
                    case UnlimitedState.None:
                    case UnlimitedState.Cancelled:
                    case UnlimitedState.Suspended:
                        unlimitedAccess = UnlimitedAccess.Revoked;
                        break;
                    // Expired state yields OfflineValid whatever the timestamps say.
                    case UnlimitedState.Expired:
                        unlimitedAccess = UnlimitedAccess.OfflineValid;
                        break;
                    default:
                        // Every other state arrives here, including Active, OfflineActive,
                        // IsSyncNecessary and any unlisted value.
                        var nowUtc = DateTimeOffset.Now.ToUniversalTime();
                        var localExpirationUtc = LocalExpirationTime;

                        // Strictly past the local expiration. IsSyncNecessary gets a grace window:
                        // OfflineExpired until expiration plus MaxTimeWithoutSync, Expired
                        // afterwards.
                        if (localExpirationUtc.Ticks < nowUtc.Ticks)
                        {
                            Log.Warning(this, $"local expiration expired: {localExpirationUtc} < {nowUtc}, state={State}");

                            if (State == UnlimitedState.IsSyncNecessary)
                            {
                                if (nowUtc.Ticks < localExpirationUtc.Add(UnlimitedInfoExtensions.MaxTimeWithoutSync).Ticks)
                                {
                                    unlimitedAccess = UnlimitedAccess.OfflineExpired;
                                }
                                else
                                {
                                    unlimitedAccess = UnlimitedAccess.Expired;
                                }
                            }
                            else
                            {
                                // Active becomes Expired; any other state reaching this point,
                                // such as OfflineActive, becomes Revoked.
                                unlimitedAccess = State == UnlimitedState.Active
                                    ? UnlimitedAccess.Expired
                                    : UnlimitedAccess.Revoked;
                            }
                        }
                        else if (LocalTimestampUtc.Ticks >= nowUtc.Ticks)
                        {
                            // Reached when the saved timestamp is at or after the current clock,
                            // meaning the clock reads no later than the last saved update; access
                            // is downgraded to Expired.
                            this.LogWarning($"last saved unlimited update is from {LocalTimestampUtc}, current local time is {nowUtc}");
                            unlimitedAccess = UnlimitedAccess.Expired;
                        }
                        else if (lastRunUtc.Where(lastRun => lastRun.Ticks >= nowUtc.Ticks).HasValue)
                        {
                            // The same check against the last recorded run. When lastRunUtc is
                            // None, Where keeps it None, so this branch is skipped.
                            Log.Warning(this, $"app was previously run on {LocalTimestampUtc}, current local time is {nowUtc}");
                            unlimitedAccess = UnlimitedAccess.Expired;
                        }
                        else
                        {
                            // Not expired and both clocks consistent: OfflineActive still gives
                            // OfflineExpired, and every other state gives Valid.
                            unlimitedAccess = State == UnlimitedState.OfflineActive
                                ? UnlimitedAccess.OfflineExpired
                                : UnlimitedAccess.Valid;
                        }

                        break;
                }
                
                // Runs after the switch, so it overrides every branch. When TransferMethod equals
                // "apple" exactly (case-sensitive), OfflineExpired and Expired become Revoked.
                // Valid, OfflineValid and Revoked pass through unchanged.
                if (TransferMethod.Where(transferMethod => transferMethod == "apple").HasValue)
                {
                    if (unlimitedAccess == UnlimitedAccess.OfflineExpired || unlimitedAccess == UnlimitedAccess.Expired)
                    {
                        unlimitedAccess = UnlimitedAccess.Revoked;
                    }
                }

                return unlimitedAccess;
            }
        }

        public UnlimitedAccess GetUnlimitedAccess()
        {
            // Reads LastRunUtc from the settings on each call and passes the result in as
            // lastRunUtc.
            var settingsReader = IoCContainer.Instance.Resolve<ISettingsReader>();
            return GetUnlimitedAccess(settingsReader.GetSettings(config => config.LastRunUtc));
        }

        public bool CanDownloadUnlimited()
        {
            // Accepts Valid and OfflineValid, so a stored Expired state (which maps to
            // OfflineValid) still allows downloads.
            var unlimitedAccess = GetUnlimitedAccess();
            this.LogDebug($"{nameof(CanDownloadUnlimited)} UnlimitedAccess: {unlimitedAccess}.");
            return unlimitedAccess == UnlimitedAccess.Valid ||
                   unlimitedAccess == UnlimitedAccess.OfflineValid;
        }
        public bool CanReadUnlimited()
        {
            var unlimitedAccess = GetUnlimitedAccess();
            // Accepts OfflineExpired and Valid; unlike downloading, OfflineValid is not enough to
            // read.
            return unlimitedAccess == UnlimitedAccess.OfflineExpired || unlimitedAccess == UnlimitedAccess.Valid;
        }
        public bool CanPurchaseUnlimited()
        {
            var unlimitedAccess = GetUnlimitedAccess();
            // Accepts the same two results as CanDownloadUnlimited, without the debug log.
            return unlimitedAccess == UnlimitedAccess.Valid ||
                   unlimitedAccess == UnlimitedAccess.OfflineValid;
        }
    }
}
