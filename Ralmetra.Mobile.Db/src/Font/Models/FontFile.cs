/*
 * Persists metadata about one font file as a Realm object: its path, size, naming strings, table
 * flags and optional bold and italic state. Every stored property switches on IsManaged, reading
 * and writing a private backing field before the object is managed and the Realm store after. The
 * nested RealmHelper, named in the Woven attribute, creates instances, copies backing-field values
 * in through the properties, and supplies IdValue as the primary key. Nullable columns are also
 * exposed as Option values, and each Update method changes one column inside Write.
 */
using System;
using System.Runtime.CompilerServices;
using Ralmetra.Mobile.Db.DataAccess;
using Optional;
using Optional.Unsafe;
using PropertyChanged;
using Realms;
using Realms.Weaving;

namespace Ralmetra.Mobile.Db.Font.Models
{
    [Preserve(true, false)]
    [Woven(typeof(RealmHelper))]
    public class FontFile : RealmObject, IFontFile
    {
        [Preserve]
        public FontFile()
        {
        }

        /// <summary>
        /// Primary key. An unmanaged instance already holds a fresh Guid string from the _idValue
        /// initializer, and writes on a managed instance go through SetValueUnique rather than
        /// SetValue.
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
        /// Parsed lazily and cached in _id. While the cache is None or Guid.Empty, every read
        /// parses IdValue again, so an empty Guid is never treated as cached. A null IdValue yields
        /// Guid.Empty, and text that is not a Guid makes Guid.Parse throw.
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
        /// Marked Required, so the store column does not accept null. CopyToRealm copies it
        /// unconditionally.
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

        /// <summary>
        /// A size of 0 is the default, which CopyToRealm skips when skipDefaults is set.
        /// </summary>
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public long FileSize
        {
            get => IsManaged ? (long) this.GetValue(nameof(FileSize)) : _fileSize;
            set
            {
                if (IsManaged)
                {
                    this.SetValue(nameof(FileSize), value);
                }
                else
                {
                    _fileSize = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Raw nullable column. FontFamily wraps it, so a null value reads as None.
        /// </summary>
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string FontFamilyValue
        {
            get => IsManaged ? (string) GetValue(nameof(FontFamilyValue)) : _fontFamilyValue;
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(FontFamilyValue), value);
                }
                else
                {
                    _fontFamilyValue = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Option view of the column: null becomes None, any other string becomes Some.
        /// </summary>
        public Option<string> FontFamily => FontFamilyValue.SomeNotNull();

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string FontSubfamilyValue
        {
            get => IsManaged ? (string) GetValue(nameof(FontSubfamilyValue)) : _fontSubfamilyValue;
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(FontSubfamilyValue), value);
                }
                else
                {
                    _fontSubfamilyValue = value;
                    RaisePropertyChanged();
                }
            }
        }

        public Option<string> FontSubfamily => FontSubfamilyValue.SomeNotNull();

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string FontNameValue
        {
            get => IsManaged ? (string) GetValue(nameof(FontNameValue)) : _fontNameValue;
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(FontNameValue), value);
                }
                else
                {
                    _fontNameValue = value;
                    RaisePropertyChanged();
                }
            }
        }

        public Option<string> FontName => FontNameValue.SomeNotNull();

        /// <summary>
        /// The three table and header flags default to false. CopyToRealm writes them only when
        /// skipDefaults is off or the flag is true.
        /// </summary>
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool HasHeadTable
        {
            get => IsManaged ? (bool) GetValue(nameof(HasHeadTable)) : _hasHeadTable;
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(HasHeadTable), value);
                }
                else
                {
                    _hasHeadTable = value;
                    RaisePropertyChanged();
                }
            }
        }

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool HasNameTable
        {
            get => IsManaged ? (bool) GetValue(nameof(HasNameTable)) : _hasNameTable;
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(HasNameTable), value);
                }
                else
                {
                    _hasNameTable = value;
                    RaisePropertyChanged();
                }
            }
        }

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool HasValidHeader
        {
            get => IsManaged ? (bool) GetValue(nameof(HasValidHeader)) : _hasValidHeader;
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(HasValidHeader), value);
                }
                else
                {
                    _hasValidHeader = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Three states: true, false, or null when boldness is not known. IsBold maps null to None.
        /// </summary>
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool? IsBoldValue
        {
            get => IsManaged ? (bool?) GetValue(nameof(IsBoldValue)) : _isBoldValue;
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(IsBoldValue), value);
                }
                else
                {
                    _isBoldValue = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// ToOption turns a null value into None and true or false into Some.
        /// </summary>
        public Option<bool> IsBold => IsBoldValue.ToOption();

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public bool? IsItalicValue
        {
            get => IsManaged ? (bool?) GetValue(nameof(IsItalicValue)) : _isItalicValue;
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(IsItalicValue), value);
                }
                else
                {
                    _isItalicValue = value;
                    RaisePropertyChanged();
                }
            }
        }

        public Option<bool> IsItalic => IsItalicValue.ToOption();

        /// <summary>
        /// Each Update method wraps a single property assignment in Write, so one call changes
        /// exactly one column.
        /// </summary>
        public void UpdateFontFamily(string fontFamily)
            => this.Write(() => FontFamilyValue = fontFamily);

        public void UpdateFontSubfamily(string fontSubfamily)
            => this.Write(() => FontSubfamilyValue = fontSubfamily);

        public void UpdateFontName(string fontName)
            => this.Write(() => FontNameValue = fontName);

        public void UpdateHasHeadTable(bool hasHeadTable)
            => this.Write(() => HasHeadTable = hasHeadTable);

        public void UpdateHasNameTable(bool hasNameTable)
            => this.Write(() => HasNameTable = hasNameTable);

        public void UpdateHasValidHeader(bool hasValidHeader)
            => this.Write(() => HasValidHeader = hasValidHeader);

        /// <summary>
        /// ToNullable turns None into null, which stores the unknown state. Some(true) stores true.
        /// </summary>
        public void UpdateIsBold(Option<bool> isBoldOrNone)
            => this.Write(() => IsBoldValue = isBoldOrNone.ToNullable());

        public void UpdateIsItalic(Option<bool> isItalicOrNone)
            => this.Write(() => IsItalicValue = isItalicOrNone.ToNullable());

        /// <summary>
        /// Each new instance gets its own Guid string here, so it has a primary key value before it
        /// is added to a Realm.
        /// </summary>
        private string _idValue = Guid.NewGuid().ToString();

        /// <summary>
        /// Cache for Id. It starts as None, which forces the first read to parse IdValue.
        /// </summary>
        private Option<Guid> _id = Option.None<Guid>();

        private string _filePath;

        private long _fileSize;

        private string _fontFamilyValue;

        private string _fontSubfamilyValue;

        private string _fontNameValue;

        private bool _hasHeadTable;

        private bool _hasNameTable;

        private bool _hasValidHeader;

        private bool? _isBoldValue;

        private bool? _isItalicValue;

        /// <summary>
        /// Helper named in the Woven attribute on the class. It builds FontFile instances, copies
        /// their fields into the store and reports the primary key.
        /// </summary>
        private class RealmHelper : IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper()
            {
            }

            public IRealmObjectBase CreateInstance()
                => new FontFile();

            public ManagedAccessor CreateAccessor()
                => null;

            /// <summary>
            /// Reads the private backing fields directly and assigns them through the properties,
            /// which write to the store when IsManaged is true. With skipDefaults set, default
            /// values (0 size, null strings, false flags) are not written. For example, an
            /// _fileSize of 0 leaves FileSize untouched. FilePath, IsBoldValue and IsItalicValue
            /// are always copied, whatever skipDefaults is.
            /// </summary>
            [Preserve]
            public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                var fontFile = (FontFile) instance;

                fontFile.FilePath = fontFile._filePath;

                if (!skipDefaults || fontFile._fileSize != 0L)
                {
                    fontFile.FileSize = fontFile._fileSize;
                }

                if (!skipDefaults || fontFile._fontFamilyValue != null)
                {
                    fontFile.FontFamilyValue = fontFile._fontFamilyValue;
                }

                if (!skipDefaults || fontFile._fontSubfamilyValue != null)
                {
                    fontFile.FontSubfamilyValue = fontFile._fontSubfamilyValue;
                }

                if (!skipDefaults || fontFile._fontNameValue != null)
                {
                    fontFile.FontNameValue = fontFile._fontNameValue;
                }

                if (!skipDefaults || fontFile._hasHeadTable)
                {
                    fontFile.HasHeadTable = fontFile._hasHeadTable;
                }

                if (!skipDefaults || fontFile._hasNameTable)
                {
                    fontFile.HasNameTable = fontFile._hasNameTable;
                }

                if (!skipDefaults || fontFile._hasValidHeader)
                {
                    fontFile.HasValidHeader = fontFile._hasValidHeader;
                }

                // The nullable bold and italic values are copied with no default check, so a null
                // is written as well.
                fontFile.IsBoldValue = fontFile._isBoldValue;
                fontFile.IsItalicValue = fontFile._isItalicValue;
            }

            /// <summary>
            /// Always succeeds and reports IdValue as the key.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
            {
                var fontFile = (FontFile) instance;
                value = fontFile.IdValue;
                return true;
            }
        }
    }
}
