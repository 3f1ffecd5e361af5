/*
 * Stores a shelf record in Realm. Each stored property reads and writes through the Realm object
 * once the shelf is managed, and through its backing field before that, raising change
 * notifications itself in the unmanaged case. Rename and the publication and removal methods make
 * their changes inside this.Write and refresh EditTime, which is derived from the last sync time.
 * OnPropertyChanged passes notifications on to the computed properties that depend on the stored
 * ones. A nested helper creates instances, copies the backing-field values in when an unmanaged
 * shelf is added to a realm, and reports LocalIdValue as the primary key.
 */
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;
using Optional.Linq;
using PropertyChanged;
using Realms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Mobile.Db.Shelves
{
    [Realms.Preserve(AllMembers = true)]
    [Woven(typeof(RealmHelper))]
    internal class Shelf : RealmObject, IShelf
    {
        /// <summary>
        /// EditTime starts at this value, and UpdateEditTime falls back to it when no last sync
        /// time is stored.
        /// </summary>
        public const long DefaultEditTime = 1;
        /// <summary>
        /// DateTime ticks are 100 ns, so dividing by 10000 turns them into milliseconds.
        /// </summary>
        private const int Ticks = 10000;

        /// <summary>
        /// Each new instance gets a fresh GUID string as its primary key value.
        /// </summary>
        private string _localIdValue = Guid.NewGuid().ToString();
        /// <summary>
        /// Caches the parsed form of LocalIdValue and stays None until LocalId is first read.
        /// </summary>
        private Optional.Option<Guid> _localId = Optional.Option.None<Guid>();

        private string _name = null;

        private long _editTime = DefaultEditTime;

        private long? _lastSyncTimeValue = null;

        private bool _isRemoved = false;

        private string _lastSyncNameValue = null;

        /// <summary>
        /// Holds the unmanaged list, or the cached list fetched from Realm. CopyToRealm clears it
        /// so that the getter fetches the managed list again.
        /// </summary>
        private IList<Publication> _publicationList = null;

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
                    // The primary-key column is set through SetValueUnique rather than SetValue.
                    SetValueUnique(nameof(LocalIdValue), value);
                }
                else
                {
                    _localIdValue = value;
                    // [DoNotNotify] keeps PropertyChanged weaving from adding its own
                    // notification, so the unmanaged branch raises it here. The same pattern
                    // repeats in every stored property.
                    RaisePropertyChanged(nameof(LocalIdValue));
                }
            }
        }

        [Ignored]
        public Guid LocalId
        {
            get
            {
                // The cache is refilled while it is None or Guid.Empty. A null LocalIdValue leaves
                // it None, so the property returns Guid.Empty, and a malformed string makes
                // Guid.Parse throw.
                if (_localId.ValueOr(() => Guid.Empty) == Guid.Empty)
                {
                    _localId = LocalIdValue.SomeNotNull().Map(Guid.Parse);
                }
                return _localId.ValueOr(() => Guid.Empty);
            }
        }

        [Required]
        [DoNotNotify]
        [Realms.Preserve]
        [WovenProperty]
        public string Name
        {
            get
            {
                if (IsManaged)
                {
                    return (string)GetValue(nameof(Name));
                }
                else
                {
                    return _name;
                }
            }
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(Name), value);
                }
                else
                {
                    _name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        [DoNotNotify]
        [Realms.Preserve]
        [WovenProperty]
        public long EditTime
        {
            get
            {
                if (IsManaged)
                {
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

        [DoNotNotify]
        [Realms.Preserve]
        [WovenProperty]
        public long? LastSyncTimeValue
        {
            get
            {
                if (IsManaged)
                {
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
        /// None when no sync time is stored.
        /// </summary>
        public Optional.Option<long> LastSyncTime => LastSyncTimeValue.ToOption();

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
        public string LastSyncNameValue
        {
            get
            {
                if (IsManaged)
                {
                    return (string)GetValue(nameof(LastSyncNameValue));
                }
                else
                {
                    return _lastSyncNameValue;
                }
            }
            set
            {
                if (IsManaged)
                {
                    SetValue(nameof(LastSyncNameValue), value);
                }
                else
                {
                    _lastSyncNameValue = value;
                    RaisePropertyChanged(nameof(LastSyncNameValue));
                }
            }
        }
        /// <summary>
        /// None only when the stored value is null, so an empty string still counts as Some.
        /// </summary>
        public Optional.Option<string> LastSyncName => LastSyncNameValue.SomeNotNull();

        [Realms.Preserve]
        [WovenProperty]
        public IList<Publication> PublicationList
        {
            get
            {
                if (_publicationList == null)
                {
                    // The list is fetched once and then reused from the field.
                    _publicationList = GetListValue<Publication>(nameof(PublicationList));
                }
                return _publicationList;
            }
        }
        public IEnumerable<IPublication> Publications => PublicationList;

        /// <summary>
        /// A shelf synced as "A" and then renamed to "B" has LastSyncNameValue "A", so UniqueId
        /// stays "A" while Name is "B".
        /// </summary>
        public string UniqueId => IsRenamed ? LastSyncName.ValueOr(() => Name) : Name;

        /// <summary>
        /// True only when the stored last sync name is neither null nor empty.
        /// </summary>
        public bool IsRenamed => LastSyncName.Map(name => !string.IsNullOrEmpty(name)).ValueOr(() => false);

        [Realms.Preserve]
        public Shelf()
        {
        }

        internal void Rename(string newName)
        {
            this.Write(() =>
            {
                // Only a real change records the previous name and refreshes EditTime. Name is
                // assigned in either case.
                if (newName != Name)
                {
                    LastSyncNameValue = Name;
                    UpdateEditTime();
                }

                Name = newName;
            });
        }

        internal void UpdateEditTime()
        {
            this.Write(() =>
            {
                Optional.Option<long> editTime = LastSyncTime;
                // The result is the current time in milliseconds minus the stored sync time. If
                // the sync time is 5,000 and DateTime.Now.Ticks / 10000 is 12,000, EditTime
                // becomes 7,000. With no sync time it is 1.
                editTime = editTime.Map(lastSyncTime => DateTime.Now.Ticks / Ticks - lastSyncTime);
                EditTime = editTime.ValueOr(() => DefaultEditTime);
            });
        }

        public int PublicationsCount => PublicationList.Count;

        internal void AddPublication(IPublication publication)
        {
            this.Write(() =>
            {
                // An IPublication that is not a Publication makes this cast throw
                // InvalidCastException.
                Publication pub = (Publication)publication;

                // Adding a publication already on the shelf changes nothing, and EditTime stays as
                // it was.
                if (PublicationList.Contains(pub))
                {
                    return;
                }

                PublicationList.Add(pub);
                UpdateEditTime();
            });
        }

        internal void RemovePublication(IPublication publication)
        {
            this.Write(() =>
            {
                // EditTime is refreshed even if the publication was not in the list.
                PublicationList.Remove((Publication)publication);
                UpdateEditTime();
            });
        }

        internal void MarkAsRemoved()
        {
            UpdateIsRemoved(true);
        }

        internal void MarsAsVisible()
        {
            UpdateIsRemoved(false);
        }

        /// <summary>
        /// EditTime is refreshed even when the flag already had the requested value.
        /// </summary>
        private void UpdateIsRemoved(bool isRemoved)
        {
            this.Write(() =>
            {
                IsRemoved = isRemoved;
                UpdateEditTime();
            });
        }

        /// <summary>
        /// Computed properties have no setters of their own, so their notifications are raised here
        /// when the stored value they read changes.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(LastSyncNameValue):
                    RaisePropertyChanged(nameof(LastSyncName));
                    RaisePropertyChanged(nameof(IsRenamed));
                    break;

                case nameof(LastSyncTimeValue):
                    RaisePropertyChanged(nameof(LastSyncTime));
                    break;

                // A notification for the list also updates the count.
                case nameof(PublicationList):
                    RaisePropertyChanged(nameof(PublicationsCount));
                    break;
            }
        }

        /// <summary>
        /// Gives Realm a way to create shelves, copy an unmanaged shelf's fields in, and read its
        /// primary key.
        /// </summary>
        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            [Realms.Preserve]
            public RealmHelper()
            {
            }

            public IRealmObjectBase CreateInstance()
            {
                return new Shelf();
            }

            public ManagedAccessor CreateAccessor()
            {
                return null;
            }

            [Realms.Preserve]
            public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                Shelf shelf = (Shelf)instance;

                // Name is required, so it is copied whatever skipDefaults says.
                shelf.Name = shelf._name;

                // With skipDefaults set, an EditTime of 0 is not written.
                if (!skipDefaults || shelf._editTime != 0)
                {
                    shelf.EditTime = shelf._editTime;
                }

                // The sync time is always copied, including null.
                shelf.LastSyncTimeValue = shelf._lastSyncTimeValue;

                if (!skipDefaults || shelf._isRemoved)
                {
                    shelf.IsRemoved = shelf._isRemoved;
                }

                if (!skipDefaults || shelf._lastSyncNameValue != null)
                {
                    shelf.LastSyncNameValue = shelf._lastSyncNameValue;
                }

                // Keeps the unmanaged list, then clears the field so that PublicationList fetches
                // the realm-managed list, which is filled from the kept one.
                IList<Publication> publications = shelf._publicationList;
                shelf._publicationList = null;
                Realms.CollectionExtensions.PopulateCollection<Publication>(publications, shelf.PublicationList, update, skipDefaults);
            }

            [Realms.Preserve]
            public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
            {
                Shelf shelf = (Shelf)instance;
                // The key is always LocalIdValue, so the method reports success every time.
                value = shelf.LocalIdValue;
                return true;
            }
        }
    }
}
