// Stand-in for Realm .NET (Realms): the Realm handle, its transactions and its dynamic API.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Realms
{
    /// <summary>
    /// A handle on the data of one database path; every Realm opened on that path sees the same
    /// objects. A write transaction belongs to the thread, so a second handle on the same thread joins it.
    /// </summary>
    public sealed class Realm : IDisposable
    {
        internal readonly RealmStore Store;
        private readonly JObject _oldTables;
        private readonly bool _counted;
        private bool _disposed;

        internal Realm(RealmStore store, bool counted)
        {
            Store = store;
            _counted = counted;
        }

        /// <summary>A read-only view of a file's tables as stored, for a migration's OldRealm.</summary>
        internal Realm(JObject oldTables)
        {
            _oldTables = oldTables;
        }

        public static Realm GetInstance(RealmConfigurationBase config = null)
        {
            return RealmStore.Acquire(config ?? RealmConfiguration.DefaultConfiguration);
        }

        /// <summary>Deletes the database file and forgets the data kept for that path.</summary>
        public static void DeleteRealm(RealmConfigurationBase configuration)
        {
            RealmStore.Delete(configuration);
        }

        public bool IsInTransaction => Store != null && Store.IsWriter;

        public Dynamic DynamicApi => new Dynamic(this);

        /// <summary>Every stored object of type T; each run of the query reads the current data.</summary>
        public IQueryable<T> All<T>()
            where T : IRealmObjectBase
        {
            var query = new LiveEnumerable<T>(Store.Snapshot<T>).AsQueryable();
            RealmCollectionExtensions.Register(query, Store);
            return query;
        }

        public T Find<T>(long? primaryKey)
            where T : IRealmObjectBase
        {
            return Store.Find<T>(primaryKey);
        }

        public T Find<T>(string primaryKey)
            where T : IRealmObjectBase
        {
            return Store.Find<T>(primaryKey);
        }

        /// <summary>Adds the object and the unmanaged objects it points at; with update, an object with the same primary key is replaced.</summary>
        public T Add<T>(T obj, bool update = false)
            where T : IRealmObjectBase
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            Store.Add((RealmObjectBase)(object)obj, update, this);
            return obj;
        }

        public void Remove(IRealmObjectBase obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (!obj.IsManaged)
            {
                throw new ArgumentException("Only a managed object can be removed.", nameof(obj));
            }

            Store.Remove(new[] { (RealmObjectBase)obj });
        }

        public void RemoveRange<T>(IQueryable<T> range)
            where T : IRealmObjectBase
        {
            Store.Remove(range.ToList().Cast<RealmObjectBase>());
        }

        public void RemoveAll<T>()
            where T : IRealmObjectBase
        {
            Store.Remove(Store.Snapshot<T>().Cast<RealmObjectBase>());
        }

        public Transaction BeginWrite()
        {
            Store.BeginWrite();
            return new Transaction(Store);
        }

        /// <summary>Runs the action in a write transaction and commits it; if the action throws, its changes are undone.</summary>
        public void Write(Action action)
        {
            using var transaction = BeginWrite();
            action();
            transaction.Commit();
        }

        public T Write<T>(Func<T> function)
        {
            using var transaction = BeginWrite();
            var result = function();
            transaction.Commit();
            return result;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (_counted)
            {
                Store.Release();
            }
        }

        /// <summary>Access to objects by class name, without their model classes.</summary>
        public readonly struct Dynamic
        {
            private readonly Realm _realm;

            internal Dynamic(Realm realm)
            {
                _realm = realm;
            }

            public IQueryable<dynamic> All(string className)
            {
                if (_realm._oldTables != null)
                {
                    var records = (_realm._oldTables[className] as JArray) ?? new JArray();
                    return records.OfType<JObject>().Select(r => (dynamic)new DynamicRecord(r)).ToList().AsQueryable();
                }

                var store = _realm.Store;
                return new LiveEnumerable<dynamic>(() => store.Snapshot(className)).AsQueryable();
            }
        }

        private sealed class DynamicRecord : DynamicObject
        {
            private readonly JObject _record;

            public DynamicRecord(JObject record)
            {
                _record = record;
            }

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                var token = _record[binder.Name];
                result = token is JValue value ? value.Value : token;
                return token != null;
            }
        }
    }

    public sealed class Transaction : IDisposable
    {
        private readonly RealmStore _store;
        private bool _done;

        internal Transaction(RealmStore store)
        {
            _store = store;
        }

        public void Commit()
        {
            _done = true;
            _store.Commit();
        }

        public void Rollback()
        {
            _done = true;
            _store.Rollback();
        }

        /// <summary>A transaction disposed without Commit is rolled back.</summary>
        public void Dispose()
        {
            if (!_done)
            {
                Rollback();
            }
        }
    }

    internal sealed class LiveEnumerable<T> : IEnumerable<T>
    {
        private readonly Func<IEnumerable<T>> _read;

        public LiveEnumerable(Func<IEnumerable<T>> read)
        {
            _read = read;
        }

        public IEnumerator<T> GetEnumerator() => _read().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
