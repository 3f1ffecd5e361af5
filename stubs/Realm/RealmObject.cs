// Stand-in for Realm .NET (Realms): RealmObject and the accessors the weaver puts into model classes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Realms
{
    public interface IRealmObjectBase
    {
        Realm Realm { get; }

        bool IsManaged { get; }

        bool IsValid { get; }
    }

    /// <summary>
    /// Unmanaged, an object keeps its values in its own fields. Once added, a woven class keeps them in
    /// <see cref="Values"/> (read and written through GetValue/SetValue), a plain class in its
    /// auto-properties; either way the instance in the store is the one every Realm on that path sees.
    /// </summary>
    public abstract class RealmObjectBase : IRealmObjectBase, INotifyPropertyChanged
    {
        internal RealmStore Store;
        internal Dictionary<string, object> Values;
        internal long RowId;
        internal bool Removed;

        public event PropertyChangedEventHandler PropertyChanged;

        public Realm Realm { get; internal set; }

        public bool IsManaged => Store != null;

        /// <summary>False once the object was removed from its realm.</summary>
        public bool IsValid => !IsManaged || !Removed;

        protected object GetValue(string propertyName)
        {
            return Values.TryGetValue(propertyName, out var value)
                ? value
                : ModelInfo.Get(GetType()).DefaultOf(propertyName);
        }

        protected void SetValue(string propertyName, object value)
        {
            if (value is RealmObjectBase related && !related.IsManaged)
            {
                Realm.Add(related);
            }

            Values[propertyName] = value;
            RaisePropertyChanged(propertyName);
        }

        /// <summary>Sets the primary key; once set it may not change.</summary>
        protected void SetValueUnique(string propertyName, object value)
        {
            if (Values.TryGetValue(propertyName, out var current) && !Equals(current, value))
            {
                throw new InvalidOperationException($"Once set, the primary key {GetType().Name}.{propertyName} cannot be changed.");
            }

            SetValue(propertyName, value);
        }

        protected IList<T> GetListValue<T>(string propertyName)
        {
            if (!IsManaged)
            {
                return new List<T>();
            }

            if (!Values.TryGetValue(propertyName, out var list))
            {
                list = new RealmList<T>(this);
                Values[propertyName] = list;
            }

            return (IList<T>)list;
        }

        protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            OnPropertyChanged(propertyName);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
        }

        internal void NotifyChanged(string propertyName) => RaisePropertyChanged(propertyName);

        /// <summary>Two managed objects are equal when they stand for the same stored row.</summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is RealmObjectBase other && IsManaged && other.Store == Store && other.RowId == RowId;
        }

        public override int GetHashCode()
        {
            return IsManaged ? RowId.GetHashCode() : base.GetHashCode();
        }
    }

    public abstract class RealmObject : RealmObjectBase
    {
    }

    /// <summary>An object owned by the one object that points at it; it goes when its owner goes.</summary>
    public abstract class EmbeddedObject : RealmObjectBase
    {
    }

    /// <summary>Returned by IRealmObjectHelper.CreateAccessor; the woven classes here use none.</summary>
    public class ManagedAccessor
    {
    }

    /// <summary>A to-many property of a managed object: adding an unmanaged object adds it to the realm.</summary>
    internal sealed class RealmList<T> : Collection<T>
    {
        private readonly RealmObjectBase _owner;

        public RealmList(RealmObjectBase owner)
        {
            _owner = owner;
        }

        internal RealmObjectBase Owner => _owner;

        protected override void InsertItem(int index, T item)
        {
            AddToRealm(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            AddToRealm(item);
            base.SetItem(index, item);
        }

        private void AddToRealm(T item)
        {
            if (item is RealmObjectBase related && !related.IsManaged && _owner.IsManaged)
            {
                _owner.Realm.Add(related);
            }
        }
    }

    public static class CollectionExtensions
    {
        /// <summary>Copies an unmanaged list into the managed one, adding its objects to the realm.</summary>
        public static void PopulateCollection<T>(ICollection<T> source, ICollection<T> target, bool update, bool skipDefaults)
        {
            if (source == null)
            {
                return;
            }

            foreach (var item in source)
            {
                if (item is RealmObjectBase related && !related.IsManaged && target is RealmList<T> list)
                {
                    list.Owner.Realm.Add(related, update);
                }

                target.Add(item);
            }
        }

    }
}
