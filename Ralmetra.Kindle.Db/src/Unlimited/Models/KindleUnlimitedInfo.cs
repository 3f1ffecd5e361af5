/*
 * Realm-persisted record of the unlimited subscription status. Each column is stored in a raw form
 * that Realm can hold: an int, a nullable number or a string. Typed read-only wrappers expose
 * these as enums, Options and a computed expiry time. OnPropertyChanged re-raises raw changes
 * under the wrapper names. The download and read checks look up a settings reader from the global
 * container and pass the stored last-run date to a GetUnlimitedAccess extension overload.
 */
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db.Extensions;
using Ralmetra.Kindle.Db.Models;
using Ralmetra.Kindle.Db.Settings;
using Ralmetra.Mobile.IoC;
using Optional;
using Optional.Unsafe;
using PropertyChanged;
using Realms;
using System;
using System.ComponentModel;

namespace Ralmetra.Kindle.Db.Unlimited.Models
{
    [Realms.PreserveAttribute]
    public class KindleUnlimitedInfo : RealmObject, IKindleUnlimitedInfo, IKindlePersistedItem
    {
        /// <summary>
        /// Every new instance defaults to this primary key, so only one row of this type can exist
        /// under it.
        /// </summary>
        public const int KindleUnlimitedInfoId = 1;

        [PrimaryKey]
        [PropertyChanged.DoNotNotify]
        [Realms.Preserve]
        public int Id { get; set; } = KindleUnlimitedInfoId;

        [PropertyChanged.DoNotNotify]
        [Realms.Preserve]
        public DateTimeOffset LocalTimestampUtc { get; set; } = DateTime.Now.ToUniversalTime();

        [PropertyChanged.DoNotNotify]
        [Realms.Preserve]
        public DateTimeOffset ServerTimestampUtc { get; set; }

        [PropertyChanged.DoNotNotify]
        [Realms.Preserve]
        public long SecondsTillExpiration { get; set; }

        [PropertyChanged.DoNotNotify]
        [Realms.Preserve]
        public int StateValue { get; set; }

        public UnlimitedState State
        {
            get
            {
                // This is a plain cast with no range check. A stored number that matches no
                // UnlimitedState member comes back as an undefined enum value rather than
                // throwing.
                return (UnlimitedState)StateValue;
            }
        }


        [PropertyChanged.DoNotNotify]
        [Realms.Preserve]
        public int ErrorCodeValue { get; set; }

        public UnlimitedError ErrorCode
        {
            get
            {
                return (UnlimitedError)ErrorCodeValue;
            }
        }


        [PropertyChanged.DoNotNotify]
        [Realms.Preserve]
        public string ServerErrorMessageValue { get; set; }

        public Option<string> ServerErrorMessage
        {
            get
            {
                // A null column gives None. Any non-null string gives Some, and that includes an
                // empty string.
                return ServerErrorMessageValue.SomeNotNull();
            }
        }


        [PropertyChanged.DoNotNotify]
        [Realms.Preserve]
        public string PacketNameValue { get; set; }

        public Option<string> PacketName
        {
            get
            {
                return PacketNameValue.SomeNotNull();
            }
        }


        [PropertyChanged.DoNotNotify]
        [Realms.Preserve]
        public string TransferMethodValue { get; set; }

        public Option<string> TransferMethod
        {
            get
            {
                return TransferMethodValue.SomeNotNull();
            }
        }


        [PropertyChanged.DoNotNotify]
        [Realms.Preserve]
        public int MaxKindleCount { get; set; }


        [PropertyChanged.DoNotNotify]
        [Realms.Preserve]
        public int RecyclesLeft { get; set; }


        [PropertyChanged.DoNotNotify]
        [Realms.Preserve]
        public long? SequenceNumberValue { get; set; }

        public Option<long> SequenceNumber
        {
            get
            {
                // A null column maps to None; a stored value such as 0 is still Some(0).
                return SequenceNumberValue.ToOption();
            }
        }


        [PropertyChanged.DoNotNotify]
        [Realms.Preserve]
        public bool IsLibrary { get; set; }


        [PropertyChanged.DoNotNotify]
        [Realms.Preserve]
        public int? MaxAllowedDownloadsValue { get; set; }

        public Option<int> MaxAllowedDownloads
        {
            get
            {
                return MaxAllowedDownloadsValue.ToOption();
            }
        }


        [PropertyChanged.DoNotNotify]
        [Realms.Preserve]
        public int? DownloadsLeftValue { get; set; }

        public Option<int> DownloadsLeft
        {
            get
            {
                return DownloadsLeftValue.ToOption();
            }
        }


        public DateTimeOffset LocalExpirationTime
        {
            get
            {
                // The expiry is counted from the local timestamp, not the server one. For example,
                // 10:00:00 UTC plus 3600 seconds gives 11:00:00 UTC, and a negative count gives a
                // time before the stamp.
                return LocalTimestampUtc.Add(TimeSpan.FromSeconds(SecondsTillExpiration));
            }
        }


        /// <summary>
        /// The wrapper properties are computed getters, so they raise no change events of their
        /// own. Each raw column change is echoed under its wrapper's name so that bindings on the
        /// typed view refresh.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            // The base notification goes first, so listeners see the raw column change before the
            // derived one.
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(ErrorCodeValue):
                    RaisePropertyChanged(nameof(IKindleUnlimitedInfo.ErrorCode));
                    break;

                case nameof(PacketNameValue):
                    RaisePropertyChanged(nameof(IKindleUnlimitedInfo.PacketName));
                    break;

                case nameof(ServerErrorMessageValue):
                    RaisePropertyChanged(nameof(ServerErrorMessage));
                    break;

                case nameof(SequenceNumberValue):
                    RaisePropertyChanged(nameof(IKindleUnlimitedInfo.SequenceNumber));
                    break;

                case nameof(StateValue):
                    RaisePropertyChanged(nameof(IKindleUnlimitedInfo.State));
                    break;

                case nameof(TransferMethodValue):
                    RaisePropertyChanged(nameof(IKindleUnlimitedInfo.TransferMethod));
                    break;

                case nameof(MaxAllowedDownloadsValue):
                    RaisePropertyChanged(nameof(MaxAllowedDownloads));
                    break;

                case nameof(DownloadsLeftValue):
                    RaisePropertyChanged(nameof(IKindleUnlimitedInfo.DownloadsLeft));
                    break;
            }
        }

        /// <summary>
        /// Downloading is allowed for the Full and DownloadOnly access levels only.
        /// </summary>
        public bool CanDownloadUnlimited()
        {
            var type = GetUnlimitedAccess();

            return type == KindleUnlimitedAccess.Full || type == KindleUnlimitedAccess.DownloadOnly;
        }

        /// <summary>
        /// Reading is allowed for the Full and ReadOnly access levels only.
        /// </summary>
        public bool CanReadUnlimited()
        {
            var type = GetUnlimitedAccess();

            return type == KindleUnlimitedAccess.Full || type == KindleUnlimitedAccess.ReadOnly;
        }

        /// <summary>
        /// Each call resolves the reader from the global container and reads LastRunDate through a
        /// fresh WithRealm call. The result therefore follows the current stored date, not a cached
        /// one.
        /// </summary>
        private KindleUnlimitedAccess GetUnlimitedAccess()
        {
            var settings = IoCContainer.Instance.Resolve<IKindleSettingsReader>();

            return this.GetUnlimitedAccess(settings.GetSettings(config => config.LastRunDate));
        }
    }
}
