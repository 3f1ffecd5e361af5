/*
 * Records when a publication should be deleted from the device and from the server, as tick values
 * kept alongside the server and local sync times that came with them.
 * PublicationExtensions.CreatePublicationRemovalData fills one from a BookToDeleteInfo and
 * MarkForRemoval stores it on the publication. RealmHelper copies the backing fields into Realm
 * when the object is added.
 */
using System;
using Ralmetra.Core.Comm.Packets.Responses;
using PropertyChanged;
using Realms;
using Realms.Weaving;

namespace Ralmetra.Mobile.Db.Publications.Models
{
    [PreserveAttribute(true, false), WovenAttribute(typeof(PublicationRemovalData.RealmHelper))]
    internal class PublicationRemovalData : RealmObject, IPublicationRemovalData
    {
        /// <summary>
        /// A long tick value copied unchanged from BookToDeleteInfo;
        /// RelativeTicksToDeleteFromServer below is filled the same way.
        /// </summary>
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public long RelativeTicksToDeleteFromDevice { get => IsManaged ? (long)GetValue(nameof(RelativeTicksToDeleteFromDevice)) : _relativeTicksToDeleteFromDevice; set { if (!IsManaged) { _relativeTicksToDeleteFromDevice = value; RaisePropertyChanged(nameof(RelativeTicksToDeleteFromDevice)); } else SetValue(nameof(RelativeTicksToDeleteFromDevice), value); } }
        private long _relativeTicksToDeleteFromDevice;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public long RelativeTicksToDeleteFromServer { get => IsManaged ? (long)GetValue(nameof(RelativeTicksToDeleteFromServer)) : _relativeTicksToDeleteFromServer; set { if (!IsManaged) { _relativeTicksToDeleteFromServer = value; RaisePropertyChanged(nameof(RelativeTicksToDeleteFromServer)); } else SetValue(nameof(RelativeTicksToDeleteFromServer), value); } }
        private long _relativeTicksToDeleteFromServer;

        /// <summary>
        /// The server and local sync times are passed in separately to MarkForRemoval, so both
        /// clocks are kept side by side instead of one being derived from the other.
        /// </summary>
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public DateTimeOffset ServerSyncTimeUtc { get => IsManaged ? (DateTimeOffset)GetValue(nameof(ServerSyncTimeUtc)) : _serverSyncTimeUtc; set { if (!IsManaged) { _serverSyncTimeUtc = value; RaisePropertyChanged(nameof(ServerSyncTimeUtc)); } else SetValue(nameof(ServerSyncTimeUtc), value); } }
        private DateTimeOffset _serverSyncTimeUtc;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public DateTimeOffset LocalSyncTimeUtc { get => IsManaged ? (DateTimeOffset)GetValue(nameof(LocalSyncTimeUtc)) : _localSyncTimeUtc; set { if (!IsManaged) { _localSyncTimeUtc = value; RaisePropertyChanged(nameof(LocalSyncTimeUtc)); } else SetValue(nameof(LocalSyncTimeUtc), value); } }
        private DateTimeOffset _localSyncTimeUtc;

        [Preserve]
        public PublicationRemovalData() { }

        private class RealmHelper : IRealmObjectHelper
        {
            public IRealmObjectBase CreateInstance() => new PublicationRemovalData();

            public ManagedAccessor CreateAccessor() => null;

            [Preserve]
            public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                var removalData = (PublicationRemovalData)instance;

                // With skipDefaults set, tick values of zero are not written. The two
                // DateTimeOffset values below are always written, even when still at their
                // default.
                if (!skipDefaults || removalData._relativeTicksToDeleteFromDevice != 0L)
                    removalData.RelativeTicksToDeleteFromDevice = removalData._relativeTicksToDeleteFromDevice;
                if (!skipDefaults || removalData._relativeTicksToDeleteFromServer != 0L)
                    removalData.RelativeTicksToDeleteFromServer = removalData._relativeTicksToDeleteFromServer;
                removalData.ServerSyncTimeUtc = removalData._serverSyncTimeUtc;
                removalData.LocalSyncTimeUtc = removalData._localSyncTimeUtc;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
            {
                // No primary key is declared, so false is returned with a null value.
                value = null;
                return false;
            }

            [Preserve]
            public RealmHelper() { }
        }
    }
}
