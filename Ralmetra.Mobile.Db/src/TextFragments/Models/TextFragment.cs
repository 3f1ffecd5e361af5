/*
 * Each woven property picks its source from IsManaged. An unmanaged TextFragment keeps values in
 * the private fields below and raises PropertyChanged itself, while a managed one goes through
 * Realm's GetValue and SetValue. When the object is added, Realm takes LocalIdValue from
 * RealmHelper.TryGetPrimaryKeyValue, and CopyToRealm moves each field into storage, adding the
 * linked Publication before it sets the link. OnPropertyChanged passes every change of a raw value
 * property on to the Option or Guid wrapper built from it. The public mutators each run their
 * assignments inside this.Write. SetAsSynchronized and MarkAsRemoved also keep LastSyncTimeValue
 * and EditTime in step.
 */
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Mobile.Db.TextFragments.Extensions;
using Optional;
using PropertyChanged;
using Realms;
using System;

using IFragment = Ralmetra.Mobile.Db.TextFragments.Models.ITextFragment;

namespace Ralmetra.Mobile.Db.TextFragments.Models
{
    /// <summary>
    /// Highlight, quote or bookmark stored in Realm. Each property reads and writes storage once
    /// the object is managed, and a private field before it is added.
    /// </summary>
    [Realms.Preserve(AllMembers = true)]
    [Woven(typeof(RealmHelper))]
    internal class TextFragment : RealmObject, IFragment
    {
        /// <summary>
        /// Divisor that turns DateTimeOffset ticks (100 ns each) into milliseconds: 10,000 ticks =
        /// 1 ms, so 1 s = 10,000,000 ticks gives 1,000.
        /// </summary>
        private const int Ticks = 10000;

        /// <summary>
        /// Primary key: every new unmanaged instance gets its own GUID string.
        /// </summary>
        private string _localIdValue = Guid.NewGuid().ToString();
        /// <summary>
        /// None means LocalId has not parsed LocalIdValue yet. The first read of LocalId fills this
        /// cache.
        /// </summary>
        private Optional.Option<Guid> _localId = Optional.Option.None<Guid>();

        /// <summary>
        /// Starts at 0, while Shelf starts its edit time at 1. When skipDefaults is set,
        /// CopyToRealm does not write a 0.
        /// </summary>
        private long _editTime = 0;

        /// <summary>
        /// Null stands for never synced, and LastSyncTime then returns None. SetAsSynchronized is
        /// the only method here that gives it a value.
        /// </summary>
        private long? _lastSyncTimeValue = null;

        /// <summary>
        /// RemoteIdValue is Required, and CopyToRealm writes this field whatever skipDefaults says,
        /// so it needs a non-null value before the object is added.
        /// </summary>
        private string _remoteIdValue = null;
        /// <summary>
        /// Cache for RemoteId, filled on demand from RemoteIdValue in the same way as _localId.
        /// </summary>
        private Optional.Option<Guid> _remoteId = Optional.Option.None<Guid>();

        /// <summary>
        /// Set to true by MarkAsRemoved. The record itself stays stored, and only the flag and
        /// EditTime change.
        /// </summary>
        private bool _isRemoved = false;

        /// <summary>
        /// Null means the fragment has no name, and Name then returns None.
        /// </summary>
        private string _nameValue = null;

        /// <summary>
        /// Offset and length both default to 0. With skipDefaults, CopyToRealm skips a zero, so an
        /// update of a fragment that starts at 0 keeps the start already stored.
        /// </summary>
        private long _textStart = 0l;

        private long _textLength = 0l;

        /// <summary>
        /// Null content and null color map to None in Content and Color.
        /// </summary>
        private string _contentValue = null;

        private string _colorValue = null;

        /// <summary>
        /// Only UpdateIsBookmark changes this after creation. CopyToRealm skips writing false when
        /// skipDefaults is set.
        /// </summary>
        private bool _isBookmark = false;

        /// <summary>
        /// Has no initializer, so it holds default(DateTimeOffset) unless a caller assigns it.
        /// CopyToRealm writes it in every case.
        /// </summary>
        private DateTimeOffset _createdDate;

        /// <summary>
        /// Link to a Publication object, which CopyToRealm adds to the Realm before it stores the
        /// link.
        /// </summary>
        private Publication _publicationValue;

        /// <summary>
        /// This is the primary key, so the managed setter calls SetValueUnique rather than
        /// SetValue.
        /// </summary>
        [PrimaryKey]
        [DoNotNotify]
        [Realms.Preserve]
        [WovenProperty]
        public string LocalIdValue
        {
            get
            {
                if (IsManaged)
                {
                    return (string)GetValue(nameof(LocalIdValue));
                }
                else
                {
                    return _localIdValue;
                }
            }
            set
            {
                if (IsManaged)
                {
                    SetValueUnique(nameof(LocalIdValue), value);
                }
                else
                {
                    _localIdValue = value;
                    // Only the unmanaged branch raises the event in this code. The managed branch
                    // writes storage and raises nothing itself, and the same holds for every woven
                    // setter below.
                    RaisePropertyChanged(nameof(LocalIdValue));
                }
            }
        }

        [Ignored]
        public Guid LocalId
        {
            get
            {
                // Parsed once and cached. Parsing runs again only while the cache is empty, so a
                // later change to LocalIdValue is not picked up. A value that is not a GUID makes
                // Guid.Parse throw FormatException.
                if (_localId.ValueOr(() => Guid.Empty) == Guid.Empty)
                {
                    // SomeNotNull turns a null LocalIdValue into None. The cache then stays empty
                    // and the getter returns Guid.Empty.
                    _localId = LocalIdValue.SomeNotNull().Map(Guid.Parse);
                }
                return _localId.ValueOr(() => Guid.Empty);
            }
        }

        /// <summary>
        /// Milliseconds between the last sync and the latest tracked change. SetAsSynchronized sets
        /// it back to 0.
        /// </summary>
        [DoNotNotify]
        [Realms.Preserve]
        [WovenProperty]
        public long EditTime
        {
            get
            {
                if (IsManaged)
                {
                    // GetValue's result is cast straight to long, matching the non-nullable field
                    // type.
                    return (long)GetValue(nameof(EditTime));
                }
                else
                {
                    return _editTime;
                }
            }
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(EditTime), value);
                }
                else
                {
                    _editTime = value;
                    RaisePropertyChanged(nameof(EditTime));
                }
            }
        }

        /// <summary>
        /// Sync moment in milliseconds (ticks / 10,000). It is null on a new fragment.
        /// </summary>
        [DoNotNotify]
        [Realms.Preserve]
        [WovenProperty]
        public long? LastSyncTimeValue
        {
            get
            {
                if (IsManaged)
                {
                    // The cast keeps null, so a fragment that was never synced reads back as null
                    // and not as 0.
                    return (long?)GetValue(nameof(LastSyncTimeValue));
                }
                else
                {
                    return _lastSyncTimeValue;
                }
            }
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(LastSyncTimeValue), value);
                }
                else
                {
                    _lastSyncTimeValue = value;
                    RaisePropertyChanged(nameof(LastSyncTimeValue));
                }
            }
        }

        /// <summary>
        /// ToOption maps null to None and a value to Some. For example, 2,000,000 gives
        /// Some(2,000,000).
        /// </summary>
        public Optional.Option<long> LastSyncTime => LastSyncTimeValue.ToOption();

        [Required]
        [Indexed]
        [DoNotNotify]
        [Realms.Preserve]
        [WovenProperty]
        public string RemoteIdValue
        {
            get
            {
                if (IsManaged)
                {
                    return (string)GetValue(nameof(RemoteIdValue));
                }
                else
                {
                    return _remoteIdValue;
                }
            }
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(RemoteIdValue), value);
                }
                else
                {
                    _remoteIdValue = value;
                    RaisePropertyChanged(nameof(RemoteIdValue));
                }
            }
        }

        public Guid RemoteId
        {
            get
            {
                // Same caching rule as LocalId. A null RemoteIdValue gives Guid.Empty.
                if (_remoteId.ValueOr(() => Guid.Empty) == Guid.Empty)
                {
                    // A value that is not a GUID makes Guid.Parse throw here on the first read,
                    // not when RemoteIdValue is set.
                    _remoteId = RemoteIdValue.SomeNotNull().Map(Guid.Parse);
                }
                return _remoteId.ValueOr(() => Guid.Empty);
            }
        }

        [DoNotNotify]
        [Realms.Preserve]
        [WovenProperty]
        public bool IsRemoved
        {
            get
            {
                if (IsManaged)
                {
                    return (bool)GetValue(nameof(IsRemoved));
                }
                else
                {
                    return _isRemoved;
                }
            }
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(IsRemoved), value);
                }
                else
                {
                    _isRemoved = value;
                    RaisePropertyChanged(nameof(IsRemoved));
                }
            }
        }

        [Indexed]
        [DoNotNotify]
        [Realms.Preserve]
        [WovenProperty]
        public string NameValue
        {
            get
            {
                if (IsManaged)
                {
                    return (string)GetValue(nameof(NameValue));
                }
                else
                {
                    return _nameValue;
                }
            }
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(NameValue), value);
                }
                else
                {
                    _nameValue = value;
                    RaisePropertyChanged(nameof(NameValue));
                }
            }
        }
        /// <summary>
        /// SomeNotNull checks only for null, so an empty name gives Some("") and not None. Content
        /// and Color below follow the same rule.
        /// </summary>
        public Optional.Option<string> Name => NameValue.SomeNotNull();

        [Indexed]
        [DoNotNotify]
        [Realms.Preserve]
        [WovenProperty]
        public long TextStart
        {
            get
            {
                if (IsManaged)
                {
                    return (long)GetValue(nameof(TextStart));
                }
                else
                {
                    return _textStart;
                }
            }
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(TextStart), value);
                }
                else
                {
                    _textStart = value;
                    RaisePropertyChanged(nameof(TextStart));
                }
            }
        }

        [DoNotNotify]
        [Realms.Preserve]
        [WovenProperty]
        public long TextLength
        {
            get
            {
                if (IsManaged)
                {
                    return (long)GetValue(nameof(TextLength));
                }
                else
                {
                    return _textLength;
                }
            }
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(TextLength), value);
                }
                else
                {
                    _textLength = value;
                    RaisePropertyChanged(nameof(TextLength));
                }
            }
        }

        [DoNotNotify]
        [Realms.Preserve]
        [WovenProperty]
        public string ContentValue
        {
            get
            {
                if (IsManaged)
                {
                    return (string)GetValue(nameof(ContentValue));
                }
                else
                {
                    return _contentValue;
                }
            }
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(ContentValue), value);
                }
                else
                {
                    _contentValue = value;
                    RaisePropertyChanged(nameof(ContentValue));
                }
            }
        }

        public Optional.Option<string> Content => ContentValue.SomeNotNull();

        [DoNotNotify]
        [Realms.Preserve]
        [WovenProperty]
        public string ColorValue
        {
            get
            {
                if (IsManaged)
                {
                    return (string)GetValue(nameof(ColorValue));
                }
                else
                {
                    return _colorValue;
                }
            }
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(ColorValue), value);
                }
                else
                {
                    _colorValue = value;
                    RaisePropertyChanged(nameof(ColorValue));
                }
            }
        }

        public Optional.Option<string> Color => ColorValue.SomeNotNull();

        [DoNotNotify]
        [Realms.Preserve]
        [WovenProperty]
        public bool IsBookmark
        {
            get
            {
                if (IsManaged)
                {
                    return (bool)GetValue(nameof(IsBookmark));
                }
                else
                {
                    return _isBookmark;
                }
            }
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(IsBookmark), value);
                }
                else
                {
                    _isBookmark = value;
                    RaisePropertyChanged(nameof(IsBookmark));
                }
            }
        }

        [DoNotNotify]
        [Realms.Preserve]
        [WovenProperty]
        public DateTimeOffset CreatedDate
        {
            get
            {
                if (IsManaged)
                {
                    return (DateTimeOffset)GetValue(nameof(CreatedDate));
                }
                else
                {
                    return _createdDate;
                }
            }
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(CreatedDate), value);
                }
                else
                {
                    _createdDate = value;
                    RaisePropertyChanged(nameof(CreatedDate));
                }
            }
        }

        /// <summary>
        /// Read-only view of PublicationValue through IPublication. UpdatePublication is the way to
        /// change it.
        /// </summary>
        public IPublication Publication => PublicationValue;

        [DoNotNotify]
        [Realms.Preserve]
        [WovenProperty]
        public Publication PublicationValue
        {
            get
            {
                if (IsManaged)
                {
                    // The stored link is converted to RealmObjectBase first and then cast to
                    // Publication. A missing link comes back as null.
                    return (Publication)(RealmObjectBase)GetValue(nameof(PublicationValue));
                }
                else
                {
                    return _publicationValue;
                }
            }
            set
            {
                if (IsManaged)
                {
                    // The value is passed as RealmObjectBase, so null clears the stored link.
                    SetValue(nameof(PublicationValue), (RealmObjectBase)value);
                }
                else
                {
                    _publicationValue = value;
                    RaisePropertyChanged(nameof(PublicationValue));
                }
            }
        }

        /// <summary>
        /// Same object as Publication, exposed through its IEbook interface.
        /// </summary>
        public IEbook Ebook => PublicationValue;

        /// <summary>
        /// Parameterless constructor for Realm's CreateInstance. It has no body, so the field
        /// initializers supply every starting value, including a fresh GUID.
        /// </summary>
        [Realms.Preserve]
        public TextFragment()
        {
        }

        /// <summary>
        /// Each backing value also raises the wrapper property built from it, so bindings to either
        /// one refresh.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            // The base call comes first, so the raw property's own change is raised before its
            // wrapper's.
            base.OnPropertyChanged(propertyName);

            // Names not listed here have no wrapper, so they get nothing extra. The properties in
            // this group include LocalIdValue, EditTime, IsRemoved, TextStart, TextLength,
            // IsBookmark and CreatedDate.
            switch (propertyName)
            {
                case nameof(RemoteIdValue):
                    RaisePropertyChanged(nameof(RemoteId));
                    break;

                case nameof(LastSyncTimeValue):
                    RaisePropertyChanged(nameof(LastSyncTime));
                    break;

                case nameof(NameValue):
                    RaisePropertyChanged(nameof(Name));
                    break;

                case nameof(ContentValue):
                    RaisePropertyChanged(nameof(Content));
                    break;

                case nameof(ColorValue):
                    RaisePropertyChanged(nameof(Color));
                    break;

                case nameof(PublicationValue):
                    RaisePropertyChanged(nameof(Publication));
                    break;
            }
        }


        /// <summary>
        /// Zmienia treść zaznaczenia
        /// </summary>
        public void UpdateContent(string content)
         {
            // Only ContentValue changes. Unlike MarkAsRemoved, the Update methods leave EditTime
            // and LastSyncTimeValue as they are.
            this.Write(() => ContentValue = content);
        }

        /// <summary>
        /// Zmienia wskaźnik czy fragment jest zakładką
        /// </summary>
        public void UpdateIsBookmark(bool isBookmark)
        {
            // One assignment inside this.Write, like the other Update methods.
            this.Write(() => IsBookmark = isBookmark);
        }

        /// <summary>
        /// Odwołanie do nowej publikacji
        /// </summary>
        public void UpdatePublication(IPublication publication)
        {
            // A publication of any other IPublication type becomes null and clears the link.
            this.Write(() => PublicationValue = publication as Publication);
        }

        /// <summary>
        /// Pozycja początku fragmentu (na podstawie wyliczenie znaków).
        /// </summary>
        public void UpdateTextStart(long textStart)
        {
            // TextLength has no matching Update method in this class, so only TextStart moves
            // here.
            this.Write(() => TextStart = textStart);
        }

        /// <summary>
        /// Oznaczenie fragmentu jako zsynchronizowany
        /// </summary>
        public void SetAsSynchronized()
        {
            // Both fields change inside a single Write call, so LastSyncTimeValue and EditTime are
            // set together. For example, a clock reading of 20,000,000,000 ticks stores 2,000,000
            // ms.
            this.Write(() =>
            {
                // Later edit times are measured from this moment, so EditTime goes back to 0.
                LastSyncTimeValue = DateTimeOffset.Now.Ticks / Ticks;
                // A later MarkAsRemoved measures its EditTime from the LastSyncTimeValue stored
                // just above.
                EditTime = 0;
            });
        }

        /// <summary>
        /// Oznaczenie fragmentu jako usunięty
        /// </summary>
        public void MarkAsRemoved()
        {
            this.Write(() =>
            {
                // IsRemoved is set before EditTime, inside the same Write call.
                IsRemoved = true;
                // Milliseconds since the last sync when the removal happened, or 1 if the fragment
                // was never synced.
                EditTime = this.CalculateModificationTimestamp();
            });
        }

        /// <summary>
        /// Used by Realm to create instances and to copy the unmanaged field values into storage
        /// when the object is added.
        /// </summary>
        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            /// <summary>
            /// Preserve keeps this constructor from being stripped by the linker, since Realm
            /// creates the helper through reflection.
            /// </summary>
            [Realms.Preserve]
            public RealmHelper()
            {
            }

            /// <summary>
            /// Realm calls this to get a blank TextFragment. Once Realm binds that instance to
            /// stored data, its getters read storage and ignore the field initializers.
            /// </summary>
            public IRealmObjectBase CreateInstance()
            {
                return new TextFragment();
            }

            public ManagedAccessor CreateAccessor()
            {
                // Returns null, so this helper provides no accessor.
                return null;
            }

            [Realms.Preserve]
            public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                // By now the object is managed, so each setter writes to storage while the private
                // fields still hold the values set before adding.
                TextFragment fragment = (TextFragment)instance;

                // With skipDefaults, fields still at their default are not written, so an update
                // keeps the stored value.
                if (!skipDefaults || fragment._editTime != 0)
                {
                    // For example, a fragment that SetAsSynchronized set back to 0 is not written
                    // when skipDefaults is set, so the stored edit time stays as it was.
                    fragment.EditTime = fragment._editTime;
                }

                // Always written, whatever skipDefaults says.
                fragment.LastSyncTimeValue = fragment._lastSyncTimeValue;
                // RemoteIdValue is Required, so _remoteIdValue must be non-null by this point.
                fragment.RemoteIdValue = fragment._remoteIdValue;

                if (!skipDefaults || fragment._isRemoved)
                {
                    // With skipDefaults, only a true flag is written, so an update cannot turn a
                    // stored true back into false through this path.
                    fragment.IsRemoved = fragment._isRemoved;
                }

                if (!skipDefaults || fragment._nameValue != null)
                {
                    // With skipDefaults, a null name is not written, so an update keeps the name
                    // already stored.
                    fragment.NameValue = fragment._nameValue;
                }

                if (!skipDefaults || fragment._textStart != 0)
                {
                    // With skipDefaults, a start of 0 is not written. A fragment that starts at
                    // offset 0 therefore keeps the stored start on update.
                    fragment.TextStart = fragment._textStart;
                }

                if (!skipDefaults || fragment._textLength != 0)
                {
                    // The same rule applies to length: with skipDefaults, a zero length is not
                    // written.
                    fragment.TextLength = fragment._textLength;
                }

                if (!skipDefaults || fragment._contentValue != null)
                {
                    // With skipDefaults, null content and null color are not written, so an update
                    // keeps the stored strings.
                    fragment.ContentValue = fragment._contentValue;
                }

                if (!skipDefaults || fragment._colorValue != null)
                {
                    fragment.ColorValue = fragment._colorValue;
                }

                if (!skipDefaults || fragment._isBookmark)
                {
                    // With skipDefaults, false is not written, so a stored true stays true on
                    // update.
                    fragment.IsBookmark = fragment._isBookmark;
                }

                // Written even when skipDefaults is set, so an unassigned _createdDate replaces
                // the stored date with the default.
                fragment.CreatedDate = fragment._createdDate;

                // The related publication is added, or updated when update is true, before the
                // link is set, so the link points at a stored object.
                if (fragment._publicationValue != null)
                {
                    fragment.Realm.Add(fragment._publicationValue, update);
                }

                // Runs even when the field is null, which clears the link in storage.
                fragment.PublicationValue = fragment._publicationValue;
            }

            [Realms.Preserve]
            public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
            {
                // Throws InvalidCastException for any IRealmObjectBase that is not a TextFragment.
                TextFragment fragment = (TextFragment)instance;
                // Updates match on the local GUID string, never on RemoteId.
                value = fragment.LocalIdValue;
                // Always returns true, because every instance carries the GUID string from its
                // field initializer or from a caller.
                return true;
            }
        }
    }
}
