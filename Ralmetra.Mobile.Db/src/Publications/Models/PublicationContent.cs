/*
 * Stores one downloadable content item of a publication as a Realm object: its file name, size,
 * hash, content type, download flag and order, plus a link to the owning Publication. Once the
 * object is managed, each stored property reads and writes Realm through GetValue and SetValue;
 * before that, it uses a plain backing field. RealmHelper copies those fields into Realm when the
 * object is added. The Update and Mark methods each change one property inside this.Write, and
 * OnPropertyChanged passes changes of stored values on to the derived Publication, Hash and
 * ContentType properties.
 */
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Optional;
using Optional.Unsafe;
using PropertyChanged;
using Realms;
using Realms.Weaving;
using System;

namespace Ralmetra.Mobile.Db.Publications.Models
{
    using Optional.Collections;
    using System.Linq;

    [PreserveAttribute(true, false), WovenAttribute(typeof(PublicationContent.RealmHelper))]
    internal class PublicationContent : RealmObject, IPublicationContent
    {
        /// <summary>
        /// Parsed lazily from LocalIdValue and cached in _localId. While the cache is None or holds
        /// Guid.Empty, it is rebuilt on every read. A null LocalIdValue yields Guid.Empty, and a
        /// string that is not a GUID makes Guid.Parse throw.
        /// </summary>
        public Guid LocalId
        {
            get
            {
                if (_localId.ValueOr(Guid.Empty) == Guid.Empty)
                    _localId = LocalIdValue.SomeNotNull().Map(value => Guid.Parse(value));

                return _localId.ValueOr(Guid.Empty);
            }
        }

        private Option<Guid> _localId = Option.None<Guid>();

        /// <summary>
        /// Used as primary key, and should not be changed
        /// </summary>
        [PrimaryKey]
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string LocalIdValue { get { return IsManaged ? (string)GetValue(nameof(LocalIdValue)) : _localIdValue; } set { if (!IsManaged) { _localIdValue = value; RaisePropertyChanged(nameof(LocalIdValue)); } else SetValueUnique(nameof(LocalIdValue), value); } }
        /// <summary>
        /// Every unmanaged instance starts with a fresh GUID string, so a new object already has a
        /// distinct primary key before it is added.
        /// </summary>
        private string _localIdValue = Guid.NewGuid().ToString();

        public IPublication Publication => PublicationValue;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public Publication PublicationValue { get => IsManaged ? (Publication)(RealmObjectBase)GetValue(nameof(PublicationValue)) : _publicationValue; set { if (!IsManaged) { _publicationValue = value; RaisePropertyChanged(nameof(PublicationValue)); } else SetValue(nameof(PublicationValue), value); } }
        private Publication _publicationValue;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string FileName { get => IsManaged ? (string)GetValue(nameof(FileName)) : _fileName; set { if (!IsManaged) { _fileName = value; RaisePropertyChanged(nameof(FileName)); } else SetValue(nameof(FileName), value); } }
        private string _fileName;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public int Size { get => IsManaged ? (int)GetValue(nameof(Size)) : _size; set { if (!IsManaged) { _size = value; RaisePropertyChanged(nameof(Size)); } else SetValue(nameof(Size), value); } }
        private int _size;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public byte[] HashValue { get => IsManaged ? (byte[])GetValue(nameof(HashValue)) : _hashValue; set { if (!IsManaged) { _hashValue = value; RaisePropertyChanged(nameof(HashValue)); } else SetValue(nameof(HashValue), value); } }
        /// <summary>
        /// None when HashValue is null, so callers get an Option instead of checking the raw array.
        /// </summary>
        public Option<byte[]> Hash => HashValue.SomeNotNull();
        private byte[] _hashValue;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public int ContentTypeValue { get => IsManaged ? (int)GetValue(nameof(ContentTypeValue)) : _contentTypeValue; set { if (!IsManaged) { _contentTypeValue = value; RaisePropertyChanged(nameof(ContentTypeValue)); } else SetValue(nameof(ContentTypeValue), value); } }
        private int _contentTypeValue;
        /// <summary>
        /// Not stored. The int is cast straight to the enum, so a stored number with no matching
        /// member passes through unchanged.
        /// </summary>
        [Ignored]
        public ContentType ContentType => (ContentType)ContentTypeValue;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool IsDownloaded { get => IsManaged ? (bool)GetValue(nameof(IsDownloaded)) : _isDownloaded; set { if (!IsManaged) { _isDownloaded = value; RaisePropertyChanged(nameof(IsDownloaded)); } else SetValue(nameof(IsDownloaded), value); } }
        private bool _isDownloaded;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public short Order { get => IsManaged ? (short)GetValue(nameof(Order)) : _order; set { if (!IsManaged) { _order = value; RaisePropertyChanged(nameof(Order)); } else SetValue(nameof(Order), value); } }
        private short _order;

        [Preserve]
        public PublicationContent() { }

        /// <summary>
        /// Only clears IsDownloaded; Size, FileName, Hash and the other fields keep their values.
        /// </summary>
        public void MarkAsDeleted()
        {
            this.Write(() =>
            {
                IsDownloaded = false;
            });
        }

        /// <summary>
        /// Marks the content downloaded once downloadedSize reaches Size. With Size 200, a value of
        /// 199 gives floor(0.995) = 0 and 0 * 100 &lt; 100, so false. A value of 200 gives 1 * 100,
        /// so true, and 450 gives floor(2.25) * 100 = 200, still true. When Size is 0 or negative,
        /// nothing is written and IsDownloaded keeps its value.
        /// </summary>
        public void UpdateDownloadedSize(int downloadedSize)
        {
            this.Write(() =>
            {
                if (Size > 0)
                    IsDownloaded = Math.Floor(downloadedSize / (float)Size) * 100 >= 100;
            });
        }

        /// <summary>
        /// Any progress of 100 or more sets IsDownloaded to true, and anything lower sets it to
        /// false. For example, 99 gives false, while 130 is clamped to 100 and gives true.
        /// </summary>
        public void UpdateDownloadProgress(int downloadProgress)
        {
            this.Write(() =>
            {
                IsDownloaded = Math.Min(100, downloadProgress) == 100;
            });
        }

        public void UpdateContentType(ContentType contentType)
        {
            this.Write(() =>
            {
                ContentTypeValue = (int)contentType;
            });
        }
        public void UpdateFileName(string fileName)
        {
            this.Write(() =>
            {
                FileName = fileName;
            });
        }
        public void UpdateHash(byte[] hash)
        {
            this.Write(() =>
            {
                HashValue = hash;
            });
        }

        public void UpdateIsDownloaded(bool isDownloaded)
        {
            this.Write(() =>
            {
                IsDownloaded = isDownloaded;
            });
        }

        public void UpdateSize(int size)
        {
            this.Write(() =>
            {
                Size = size;
            });
        }

        /// <summary>
        /// The derived properties have no setters, so their change events are raised here whenever
        /// the stored value they wrap changes.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(PublicationValue))
                RaisePropertyChanged(nameof(Publication));
            else if (propertyName == nameof(HashValue))
                RaisePropertyChanged(nameof(Hash));
            else if (propertyName == nameof(ContentTypeValue))
                RaisePropertyChanged(nameof(ContentType));
        }

        /// <summary>
        /// Creates instances for Realm and copies an unmanaged object's backing fields into the
        /// database when it is added.
        /// </summary>
        private class RealmHelper : IRealmObjectHelper
        {
            public IRealmObjectBase CreateInstance() => new PublicationContent();

            public ManagedAccessor CreateAccessor() => null;

            [Preserve]
            public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                var content = (PublicationContent)instance;

                // The linked publication is added first, with the same update flag, so the
                // reference assigned next points at an object in this Realm. PublicationValue
                // itself is assigned whatever skipDefaults says, even when null.
                if (content._publicationValue != null)
                    content.Realm.Add(content._publicationValue, update);
                content.PublicationValue = content._publicationValue;

                // With skipDefaults set, fields still at their default (null, 0 or false) are not
                // written. Without it, every field is copied.
                if (!skipDefaults || content._fileName != null)
                    content.FileName = content._fileName;
                if (!skipDefaults || content._size != 0)
                    content.Size = content._size;
                if (!skipDefaults || content._hashValue != null)
                    content.HashValue = content._hashValue;
                if (!skipDefaults || content._contentTypeValue != 0)
                    content.ContentTypeValue = content._contentTypeValue;
                if (!skipDefaults || content._isDownloaded)
                    content.IsDownloaded = content._isDownloaded;
                if (!skipDefaults || content._order != 0)
                    content.Order = content._order;
            }

            /// <summary>
            /// LocalIdValue is the primary key, so a key is always reported as present.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
            {
                value = ((PublicationContent)instance).LocalIdValue;
                return true;
            }

            [Preserve]
            public RealmHelper() { }
        }
    }
}
