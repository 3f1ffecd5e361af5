/*
 * Persists a font's path and the optional path of its preview image as a Realm object. Each stored
 * property reads and writes a private backing field while unmanaged and the Realm store once
 * managed, switching on IsManaged. The nested RealmHelper copies those fields in through the
 * properties and reports IdValue as the primary key. FontFileService reads ImagePreviewFilePath
 * from this type to find and check preview images.
 */
using System;
using System.Runtime.CompilerServices;
using Ralmetra.Mobile.Db.DataAccess;
using Optional;
using PropertyChanged;
using Realms;
using Realms.Weaving;

namespace Ralmetra.Mobile.Db.Font.Models
{
    [Preserve(true, false)]
    [Woven(typeof(RealmHelper))]
    public class FontItem : RealmObject, IFontItem
    {
        [Preserve]
        public FontItem()
        {
        }

        /// <summary>
        /// Primary key. An unmanaged instance already holds a fresh Guid string from _idValue, and
        /// managed writes go through SetValueUnique.
        /// </summary>
        [PrimaryKey]
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string IdValue
        {
            get => IsManaged ? (string) GetValue(nameof(IdValue)) : _idValue;
            set
            {
                if (IsManaged)
                {
                    SetValueUnique(nameof(IdValue), value);
                }
                else
                {
                    _idValue = value;
                    RaisePropertyChanged(nameof(IdValue));
                }
            }
        }

        /// <summary>
        /// Parsed lazily and cached in _id. It is parsed again while the cache is None or
        /// Guid.Empty. A null IdValue yields Guid.Empty, and text that is not a Guid makes
        /// Guid.Parse throw.
        /// </summary>
        public Guid Id
        {
            get
            {
                if (_id.ValueOr(Guid.Empty) == Guid.Empty)
                {
                    _id = IdValue.SomeNotNull().Map(Guid.Parse);
                }

                return _id.ValueOr(Guid.Empty);
            }
        }

        /// <summary>
        /// Marked Required, so the column does not accept null. CopyToRealm always copies it.
        /// </summary>
        [Required]
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string FilePath
        {
            get => IsManaged ? (string) this.GetValue(nameof(FilePath)) : _filePath;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(FilePath), value);
                }
                else
                {
                    _filePath = value;
                    RaisePropertyChanged();
                }
            }
        }

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string ImagePreviewFilePathValue
        {
            get => IsManaged ? (string) GetValue(nameof(ImagePreviewFilePathValue)) : _imagePreviewFilePathValue;
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(ImagePreviewFilePathValue), value);
                }
                else
                {
                    _imagePreviewFilePathValue = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// A null column value surfaces as None. FontFileService then reports that no preview file
        /// exists.
        /// </summary>
        public Option<string> ImagePreviewFilePath => ImagePreviewFilePathValue.SomeNotNull();

        /// <summary>
        /// Runs the assignment inside Write. Passing null clears the preview path, which then reads
        /// as None.
        /// </summary>
        public void UpdateImagePreviewFilePath(string imagePreviewFilePath)
            => this.Write(() => ImagePreviewFilePathValue = imagePreviewFilePath);

        /// <summary>
        /// Gives every new instance a distinct key before it is added to a Realm.
        /// </summary>
        private string _idValue = Guid.NewGuid().ToString();

        private Option<Guid> _id = Option.None<Guid>();

        private string _filePath;

        private string _imagePreviewFilePathValue;

        private class RealmHelper : IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper()
            {
            }

            public IRealmObjectBase CreateInstance()
                => new FontItem();

            public ManagedAccessor CreateAccessor()
                => null;

            /// <summary>
            /// FilePath is always copied. The preview path is copied only when skipDefaults is off
            /// or the field is not null.
            /// </summary>
            [Preserve]
            public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                var fontItem = (FontItem) instance;

                fontItem.FilePath = fontItem._filePath;

                if (!skipDefaults || fontItem._imagePreviewFilePathValue != null)
                {
                    fontItem.ImagePreviewFilePathValue = fontItem._imagePreviewFilePathValue;
                }
            }

            /// <summary>
            /// Always succeeds and reports IdValue as the key.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
            {
                var fontItem = (FontItem) instance;
                value = fontItem.IdValue;
                return true;
            }
        }
    }
}
