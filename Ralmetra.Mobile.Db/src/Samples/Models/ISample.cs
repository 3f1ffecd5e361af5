/*
 * Defines a downloadable sample and its Realm-persisted model. Each stored property reads and
 * writes through Realm once the object is managed, and otherwise uses a private backing field and
 * raises its own change notice. When an unmanaged object is added, the nested helper copies those
 * backing fields into Realm and supplies the primary key. The update methods wrap each setter in
 * Write. OnPropertyChanged forwards changes of stored values to the computed properties built on
 * them.
 */
using System;
using System.ComponentModel;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Models;
using Optional;
using Optional.Unsafe;
using PropertyChanged;
using Realms;
using Realms.Weaving;

namespace Ralmetra.Mobile.Db.Samples.Models
{
    /// <summary>
    /// Read-only view of a sample, plus the three mutators callers need for download tracking.
    /// </summary>
    public interface ISample : IPersistedItem, INotifyPropertyChanged
    {
        Guid LocalId { get; }
        long RemoteId { get; }
        string Title { get; }
        string RemoteUrl { get; }
        string FileName { get; }
        Common.Data.ContentType ContentType { get; }
        int DownloadProgress { get; }
        bool IsDownloaded { get; }
        bool IsEbook { get; }
        void UpdateDownloadDate(DateTimeOffset downloadDate);
        void UpdateDownloadProgress(int progress);
        void MarkAsDownloaded();
    }

    [Woven(typeof(RealmHelper))]
    [Preserve(AllMembers = true)]
    internal class Sample : RealmObject, ISample, IPersistedItem
    {
        /// <summary>
        /// Primary key, kept as a string and written with SetValueUnique when managed; before
        /// management it comes from the backing field, which starts as a new Guid string.
        /// </summary>
        [PrimaryKey]
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string LocalIdValue {
            get => IsManaged ? (string)GetValue(nameof(LocalIdValue)) : localIdValue;
            set {
                if (IsManaged) {
                    SetValueUnique(nameof(LocalIdValue), value);
                } else {
                    localIdValue = value;
                    RaisePropertyChanged(nameof(LocalIdValue));
                }
            }
        }

        /// <summary>
        /// Each new unmanaged instance gets its own Guid here; CopyToRealm does not copy this
        /// field, because Realm takes the key from TryGetPrimaryKeyValue instead.
        /// </summary>
        string localIdValue = Guid.NewGuid().ToString();

        public Guid LocalId {
            get {
                // The parsed Guid is cached, and parsing is retried while the cache is None or
                // Guid.Empty. A null LocalIdValue leaves the cache None and returns Guid.Empty; a
                // string that is not a Guid makes Guid.Parse throw FormatException.
                if (_localId.ValueOr(Guid.Empty) == Guid.Empty) {
                    _localId = LocalIdValue.SomeNotNull().Map(Guid.Parse);
                }

                return _localId.ValueOr(Guid.Empty);
            }
        }

        Option<Guid> _localId = Option.None<Guid>();

        /// <summary>
        /// Indexed so that queries by remote id do not have to scan every sample.
        /// </summary>
        [Indexed]
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public long RemoteId {
            get => IsManaged ? (long)GetValue(nameof(RemoteId)) : remoteId;
            set {
                if (IsManaged) {
                    SetValue(nameof(RemoteId), value);
                } else {
                    remoteId = value;
                    RaisePropertyChanged(nameof(RemoteId));
                }
            }
        }

        long remoteId;

        /// <summary>
        /// Required, so a managed sample cannot hold a null title.
        /// </summary>
        [Required]
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string Title {
            get => IsManaged ? (string)GetValue(nameof(Title)) : title;
            set {
                if (IsManaged) {
                    SetValue(nameof(Title), value);
                } else {
                    title = value;
                    RaisePropertyChanged(nameof(Title));
                }
            }
        }

        string title;

        [Required]
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string RemoteUrl {
            get => IsManaged ? (string)GetValue(nameof(RemoteUrl)) : remoteUrl;
            set {
                if (IsManaged) {
                    SetValue(nameof(RemoteUrl), value);
                } else {
                    remoteUrl = value;
                    RaisePropertyChanged(nameof(RemoteUrl));
                }
            }
        }

        string remoteUrl;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public DateTimeOffset DownloadDate {
            get => IsManaged ? (DateTimeOffset)GetValue(nameof(DownloadDate)) : downloadDate;
            set {
                if (IsManaged) {
                    SetValue(nameof(DownloadDate), value);
                } else {
                    downloadDate = value;
                    RaisePropertyChanged(nameof(DownloadDate));
                }
            }
        }

        DateTimeOffset downloadDate;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public DateTimeOffset? LastAccessValue {
            get => IsManaged ? (DateTimeOffset?)GetValue(nameof(LastAccessValue)) : lastAccess;
            set {
                if (IsManaged) {
                    SetValue(nameof(LastAccessValue), value);
                } else {
                    lastAccess = value;
                    RaisePropertyChanged(nameof(LastAccessValue));
                }
            }
        }

        DateTimeOffset? lastAccess;

        /// <summary>
        /// Wraps the nullable stored value: null becomes None and a set date becomes Some.
        /// </summary>
        [Ignored]
        public Option<DateTimeOffset> LastAccess => LastAccessValue.ToOption();

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string FileName {
            get => IsManaged ? (string)GetValue(nameof(FileName)) : fileName;
            set {
                if (IsManaged) {
                    SetValue(nameof(FileName), value);
                } else {
                    fileName = value;
                    RaisePropertyChanged(nameof(FileName));
                }
            }
        }

        string fileName;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public int ContentTypeValue {
            get => IsManaged ? (int)GetValue(nameof(ContentTypeValue)) : contentTypeValue;
            set {
                if (IsManaged) {
                    SetValue(nameof(ContentTypeValue), value);
                } else {
                    contentTypeValue = value;
                    RaisePropertyChanged(nameof(ContentTypeValue));
                }
            }
        }

        int contentTypeValue;

        /// <summary>
        /// Casts the stored int straight to the enum, so an int with no named member still comes
        /// through as that raw value.
        /// </summary>
        [Ignored]
        public Common.Data.ContentType ContentType => (Common.Data.ContentType)ContentTypeValue;

        /// <summary>
        /// True only at exactly 100: a progress of 99 gives false.
        /// </summary>
        public bool IsDownloaded => DownloadProgress == 100;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public int DownloadProgress {
            get => IsManaged ? (int)GetValue(nameof(DownloadProgress)) : downloadProgress;
            set {
                if (IsManaged) {
                    SetValue(nameof(DownloadProgress), value);
                } else {
                    downloadProgress = value;
                    RaisePropertyChanged(nameof(DownloadProgress));
                }
            }
        }

        int downloadProgress;

        public bool IsEbook => ContentType == Common.Data.ContentType.Ebook;

        [Preserve]
        public Sample() {
        }

        public void UpdateDownloadDate(DateTimeOffset downloadDate) =>
                this.Write(() => DownloadDate = downloadDate);

        /// <summary>
        /// Only the upper end is capped: 130 is stored as 100, which makes IsDownloaded true, while
        /// lower values are stored as given.
        /// </summary>
        public void UpdateDownloadProgress(int progress) =>
                this.Write(() => DownloadProgress = Math.Min(100, progress));

        public void UpdateLastAccess(Option<DateTimeOffset> lastAccessOrNone) =>
                this.Write(() => LastAccessValue = lastAccessOrNone.ToNullable());

        public void UpdateRemoteUrl(string remoteUrl) =>
                this.Write(() => RemoteUrl = remoteUrl);

        public void UpdateTitle(string title) =>
                this.Write(() => Title = title);

        /// <summary>
        /// Goes through UpdateDownloadProgress, so IsDownloaded turns true and its change notice
        /// fires through OnPropertyChanged.
        /// </summary>
        public void MarkAsDownloaded() => UpdateDownloadProgress(100);

        /// <summary>
        /// After the base handling, a change to a stored value also raises a notice for the
        /// computed property that reads it: ContentTypeValue to ContentType, DownloadProgress to
        /// IsDownloaded, LastAccessValue to LastAccess. Other names get only the base handling.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName) {
                case nameof(ContentTypeValue):
                    RaisePropertyChanged(nameof(ContentType));
                    return;
                case nameof(DownloadProgress):
                    RaisePropertyChanged(nameof(IsDownloaded));
                    return;
                case nameof(LastAccessValue):
                    RaisePropertyChanged(nameof(LastAccess));
                    return;
            }
        }

        /// <summary>
        /// Woven helper that Realm uses to create instances, copy unmanaged state in and read the
        /// primary key.
        /// </summary>
        class RealmHelper : IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper() {
            }

            public IRealmObjectBase CreateInstance() => new Sample();

            /// <summary>
            /// Returns no accessor.
            /// </summary>
            public ManagedAccessor CreateAccessor() => null;

            [Preserve]
            public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                // Reads the private fields rather than the properties, because once the object is
                // managed the getters would return Realm's stored values instead of the values set
                // before it was added.
                var sample = (Sample)instance;
                // With skipDefaults set, a field still at its default (0 or null) is not written.
                // For example, remoteId 0 is skipped, while 42 is copied. Title, RemoteUrl,
                // DownloadDate and LastAccessValue are written either way.
                if (!skipDefaults || sample.remoteId != 0) {
                    sample.RemoteId = sample.remoteId;
                }
                sample.Title = sample.title;
                sample.RemoteUrl = sample.remoteUrl;
                sample.DownloadDate = sample.downloadDate;
                sample.LastAccessValue = sample.lastAccess;
                if (!skipDefaults || sample.fileName != null) {
                    sample.FileName = sample.fileName;
                }
                if (!skipDefaults || sample.contentTypeValue != 0) {
                    sample.ContentTypeValue = sample.contentTypeValue;
                }
                if (!skipDefaults || sample.downloadProgress != 0) {
                    sample.DownloadProgress = sample.downloadProgress;
                }
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
            {
                var sample = (Sample)instance;
                // The key is always available, since LocalIdValue starts as a Guid string on
                // construction, so this always reports success.
                value = sample.LocalIdValue;
                return true;
            }
        }
    }
}
