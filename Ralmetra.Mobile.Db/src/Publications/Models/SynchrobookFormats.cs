/*
 * Embedded Realm object that stores three format values (retail, unlimited and library unlimited)
 * as ints and exposes each one as an AvailableFormat. Create builds it from an
 * AvailableFormatsDTO. OnPropertyChanged passes changes of the stored ints on to the enum
 * properties, and RealmHelper copies the backing fields into Realm.
 */
using Ralmetra.Core.Api3.AvailableFormats;
using PropertyChanged;
using Realms;
using Realms.Weaving;

namespace Ralmetra.Mobile.Db.Publications.Models
{
    [PreserveAttribute(true, false), WovenAttribute(typeof(SynchrobookFormats.RealmHelper))]
    public class SynchrobookFormats : EmbeddedObject, ISynchrobookFormats
    {
        /// <summary>
        /// A private stored int. Callers read Retail, which casts it back to AvailableFormat
        /// without any range check; the other two formats follow the same pattern.
        /// </summary>
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        int RetailFormat { get => IsManaged ? (int)GetValue(nameof(RetailFormat)) : _retailFormat; set { if (!IsManaged) { _retailFormat = value; RaisePropertyChanged(nameof(RetailFormat)); } else SetValue(nameof(RetailFormat), value); } }
        private int _retailFormat;

        public AvailableFormat Retail => (AvailableFormat)RetailFormat;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        int UnlimitedFormat { get => IsManaged ? (int)GetValue(nameof(UnlimitedFormat)) : _unlimitedFormat; set { if (!IsManaged) { _unlimitedFormat = value; RaisePropertyChanged(nameof(UnlimitedFormat)); } else SetValue(nameof(UnlimitedFormat), value); } }
        private int _unlimitedFormat;

        public AvailableFormat Unlimited => (AvailableFormat)UnlimitedFormat;

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        int LibraryUnlimitedFormat { get => IsManaged ? (int)GetValue(nameof(LibraryUnlimitedFormat)) : _libraryUnlimitedFormat; set { if (!IsManaged) { _libraryUnlimitedFormat = value; RaisePropertyChanged(nameof(LibraryUnlimitedFormat)); } else SetValue(nameof(LibraryUnlimitedFormat), value); } }
        private int _libraryUnlimitedFormat;

        public AvailableFormat LibraryUnlimited => (AvailableFormat)LibraryUnlimitedFormat;

        /// <summary>
        /// Casts each DTO enum to its int. The new object is unmanaged, so these setters only fill
        /// the backing fields until it is added.
        /// </summary>
        internal static SynchrobookFormats Create(AvailableFormatsDTO dto)
        {
            return new SynchrobookFormats()
            {
                RetailFormat = (int)dto.Retail,
                UnlimitedFormat = (int)dto.Unlimited,
                LibraryUnlimitedFormat = (int)dto.LibraryUnlimited,
            };
        }

        /// <summary>
        /// The enum wrappers have no storage, so their change events are raised here when the
        /// matching int changes.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(RetailFormat))
                RaisePropertyChanged(nameof(Retail));
            else if (propertyName == nameof(UnlimitedFormat))
                RaisePropertyChanged(nameof(Unlimited));
            else if (propertyName == nameof(LibraryUnlimitedFormat))
                RaisePropertyChanged(nameof(LibraryUnlimited));
        }

        [Preserve]
        public SynchrobookFormats() { }

        private class RealmHelper : IRealmObjectHelper
        {
            public IRealmObjectBase CreateInstance() => new SynchrobookFormats();

            public ManagedAccessor CreateAccessor() => null;

            [Preserve]
            public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                var formats = (SynchrobookFormats)instance;

                // With skipDefaults set, a format whose int is 0 is not written; otherwise all
                // three are copied.
                if (!skipDefaults || formats._retailFormat != 0)
                    formats.RetailFormat = formats._retailFormat;
                if (!skipDefaults || formats._unlimitedFormat != 0)
                    formats.UnlimitedFormat = formats._unlimitedFormat;
                if (!skipDefaults || formats._libraryUnlimitedFormat != 0)
                    formats.LibraryUnlimitedFormat = formats._libraryUnlimitedFormat;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
            {
                // An embedded object cannot have a primary key, so false is returned with a null
                // value.
                value = null;
                return false;
            }

            [Preserve]
            public RealmHelper() { }
        }
    }
}
