// Stand-in for Realm .NET (Realms): the shared data behind every Realm opened on one database path.
// Objects live in memory; each commit writes them to the configuration's DatabasePath as JSON
// (AES-encrypted when the configuration has an EncryptionKey); an in-memory configuration writes nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Realms
{
    internal sealed class RealmStore
    {
        private static readonly Dictionary<string, RealmStore> OpenStores = new Dictionary<string, RealmStore>();

        private readonly object _data = new object();
        private readonly object _writeLock = new object();
        private readonly Dictionary<Type, List<RealmObjectBase>> _tables = new Dictionary<Type, List<RealmObjectBase>>();
        private readonly List<RealmObjectBase> _removedInWrite = new List<RealmObjectBase>();
        private readonly List<INotificationSubscription> _subscriptions = new List<INotificationSubscription>();
        private readonly RealmConfigurationBase _config;
        private readonly Realm _owner;
        private Thread _writer;
        private long _nextRowId = 1;
        private ulong _schemaVersion;
        private JObject _committed;
        private int _references;

        private RealmStore(RealmConfigurationBase config)
        {
            _config = config;
            _owner = new Realm(this, false);
        }

        public bool IsWriter => _writer == Thread.CurrentThread;

        public static Realm Acquire(RealmConfigurationBase config)
        {
            lock (OpenStores)
            {
                if (!OpenStores.TryGetValue(config.DatabasePath, out var store))
                {
                    store = new RealmStore(config);
                    store.Open();
                    OpenStores[config.DatabasePath] = store;
                }

                store._references++;
                return new Realm(store, true);
            }
        }

        /// <summary>A file-backed store is dropped when its last Realm closes and read again on the next open.</summary>
        public void Release()
        {
            lock (OpenStores)
            {
                if (--_references == 0 && !_config.IsInMemory && OpenStores.TryGetValue(_config.DatabasePath, out var open) && open == this)
                {
                    OpenStores.Remove(_config.DatabasePath);
                }
            }
        }

        public static void Delete(RealmConfigurationBase config)
        {
            lock (OpenStores)
            {
                OpenStores.Remove(config.DatabasePath);
                if (File.Exists(config.DatabasePath))
                {
                    File.Delete(config.DatabasePath);
                }
            }
        }

        private void Open()
        {
            _schemaVersion = _config.SchemaVersion;
            if (_config.IsInMemory || !File.Exists(_config.DatabasePath))
            {
                _committed = Serialize();
                Persist();
                return;
            }

            var root = ReadFile();
            var fileVersion = (ulong)root["schemaVersion"];
            if (fileVersion > _config.SchemaVersion)
            {
                throw new InvalidOperationException(
                    $"{_config.DatabasePath} has schema version {fileVersion}, newer than the configuration's {_config.SchemaVersion}.");
            }

            _nextRowId = (long)root["nextId"];
            _schemaVersion = fileVersion;
            Load((JObject)root["tables"], new Dictionary<long, RealmObjectBase>());
            _committed = root;

            if (fileVersion < _config.SchemaVersion)
            {
                var migrate = (_config as RealmConfiguration)?.MigrationCallback;
                BeginWrite();
                _schemaVersion = _config.SchemaVersion;
                try
                {
                    migrate?.Invoke(new Migration(new Realm((JObject)root["tables"]), _owner), fileVersion);
                }
                catch
                {
                    Rollback();
                    throw;
                }

                Commit();
            }

            var compact = (_config as RealmConfiguration)?.ShouldCompactOnLaunch;
            var size = (ulong)new FileInfo(_config.DatabasePath).Length;
            if (compact != null && compact(size, size))
            {
                Persist();
            }
        }

        // ---- transactions

        public void BeginWrite()
        {
            if (IsWriter)
            {
                throw new InvalidOperationException("The realm is already in a write transaction.");
            }

            Monitor.Enter(_writeLock);
            _writer = Thread.CurrentThread;
            _removedInWrite.Clear();
        }

        public void Commit()
        {
            EnsureWriter();
            var changed = new List<(RealmObjectBase Obj, string Property)>();
            try
            {
                lock (_data)
                {
                    AddUnmanagedRelations();
                    var before = _committed;
                    _committed = Serialize();
                    Persist();
                    changed = ChangedPlainProperties((JObject)before["tables"], (JObject)_committed["tables"]);
                }
            }
            finally
            {
                EndWrite();
            }

            foreach (var (obj, property) in changed)
            {
                obj.NotifyChanged(property);
            }

            Notify();
        }

        /// <summary>
        /// Plain models keep their values in auto-properties, which raise nothing when set; their
        /// changes are announced when the write commits, as a realm announces changes.
        /// </summary>
        private List<(RealmObjectBase, string)> ChangedPlainProperties(JObject before, JObject after)
        {
            var changed = new List<(RealmObjectBase, string)>();
            foreach (var table in _tables.Where(t => !ModelInfo.Get(t.Key).IsWoven))
            {
                var old = ((before[table.Key.Name] as JArray) ?? new JArray()).OfType<JObject>().ToDictionary(r => (long)r["$id"]);
                var now = ((after[table.Key.Name] as JArray) ?? new JArray()).OfType<JObject>().ToDictionary(r => (long)r["$id"]);
                foreach (var obj in table.Value.Where(o => old.ContainsKey(o.RowId)))
                {
                    foreach (var property in ModelInfo.Get(table.Key).Properties.Where(p => !p.HandWoven))
                    {
                        if (!JToken.DeepEquals(old[obj.RowId][property.Name], now[obj.RowId][property.Name]))
                        {
                            changed.Add((obj, property.Name));
                        }
                    }
                }
            }

            return changed;
        }

        /// <summary>Puts every object back to its state at the last commit.</summary>
        public void Rollback()
        {
            EnsureWriter();
            try
            {
                lock (_data)
                {
                    var known = _removedInWrite.Concat(_tables.Values.SelectMany(t => t))
                        .GroupBy(o => o.RowId)
                        .ToDictionary(g => g.Key, g => g.Last());
                    _nextRowId = (long)_committed["nextId"];
                    Load((JObject)_committed["tables"], known);
                    foreach (var added in known.Values.Where(o => o.RowId >= _nextRowId))
                    {
                        added.Store = null;
                        added.Realm = null;
                    }
                }
            }
            finally
            {
                EndWrite();
            }
        }

        private void EndWrite()
        {
            _writer = null;
            _removedInWrite.Clear();
            Monitor.Exit(_writeLock);
        }

        private void EnsureWriter()
        {
            if (!IsWriter)
            {
                throw new InvalidOperationException("Cannot modify managed objects outside of a write transaction.");
            }
        }

        // ---- reading

        public T[] Snapshot<T>()
        {
            lock (_data)
            {
                return Objects(typeof(T)).Cast<T>().ToArray();
            }
        }

        public RealmObjectBase[] Snapshot(string className)
        {
            lock (_data)
            {
                return _tables.Where(t => t.Key.Name == className).SelectMany(t => t.Value).ToArray();
            }
        }

        private IEnumerable<RealmObjectBase> Objects(Type type) =>
            _tables.Where(t => type.IsAssignableFrom(t.Key)).SelectMany(t => t.Value);

        public T Find<T>(object key)
        {
            lock (_data)
            {
                foreach (var table in _tables.Where(t => typeof(T).IsAssignableFrom(t.Key)))
                {
                    var info = ModelInfo.Get(table.Key);
                    if (info.PrimaryKey == null)
                    {
                        continue;
                    }

                    var found = table.Value.FirstOrDefault(o => SameKey(info.Read(o, info.PrimaryKey), key));
                    if (found != null)
                    {
                        return (T)(object)found;
                    }
                }

                return default;
            }
        }

        private static bool SameKey(object stored, object key)
        {
            if (stored is IConvertible && !(stored is string) && key is IConvertible && !(key is string))
            {
                return Convert.ToInt64(stored, CultureInfo.InvariantCulture) == Convert.ToInt64(key, CultureInfo.InvariantCulture);
            }

            return Equals(stored, key);
        }

        // ---- writing

        public void Add(RealmObjectBase obj, bool update, Realm realm)
        {
            if (obj.IsManaged)
            {
                if (obj.Store != this)
                {
                    throw new InvalidOperationException("The object is already managed by another realm.");
                }

                return;
            }

            EnsureWriter();
            lock (_data)
            {
                var info = ModelInfo.Get(obj.GetType());
                var key = info.PrimaryKeyOf(obj);
                var table = Table(obj.GetType());
                var existing = info.PrimaryKey == null ? null : table.FirstOrDefault(o => SameKey(info.Read(o, info.PrimaryKey), key));
                if (existing != null && !update)
                {
                    throw new InvalidOperationException($"A {obj.GetType().Name} with primary key {key} already exists.");
                }

                // A plain class's hand-woven properties read their own fields until the object is managed.
                var handWoven = info.Properties.Where(p => p.HandWoven && p.Kind != PropertyKind.List)
                    .Select(p => (p.Name, Value: p.Info.GetValue(obj))).ToList();

                obj.Store = this;
                obj.Realm = realm;
                obj.Removed = false;
                obj.RowId = existing?.RowId ?? _nextRowId++;

                if (info.IsWoven)
                {
                    // An update shares the stored values, so the old and the new instance stand for one row.
                    obj.Values = existing?.Values ?? new Dictionary<string, object>();
                    if (info.PrimaryKey != null)
                    {
                        obj.Values[info.PrimaryKey.Name] = key;
                    }

                    if (existing == null)
                    {
                        table.Add(obj);
                    }

                    SetBacklinks(obj, info);
                    info.Helper.CopyToRealm(obj, update, false);
                    return;
                }

                obj.Values ??= new Dictionary<string, object>();
                foreach (var (name, value) in handWoven)
                {
                    obj.Values[name] = value;
                }

                if (existing != null)
                {
                    table[table.IndexOf(existing)] = obj;
                    Redirect(existing, obj);
                }
                else
                {
                    table.Add(obj);
                }

                SetBacklinks(obj, info);
                AddRelations(obj, info, update);
            }
        }

        private void AddRelations(RealmObjectBase obj, ModelInfo info, bool update)
        {
            foreach (var property in info.Properties)
            {
                if (property.Kind == PropertyKind.Object && info.Read(obj, property) is RealmObjectBase related && !related.IsManaged)
                {
                    Add(related, update, obj.Realm);
                }
                else if (property.Kind == PropertyKind.List && info.Read(obj, property) is IEnumerable items)
                {
                    foreach (var item in items.OfType<RealmObjectBase>().Where(i => !i.IsManaged).ToList())
                    {
                        Add(item, update, obj.Realm);
                    }
                }
            }
        }

        /// <summary>Objects set on a plain model's properties inside a write are added when it commits.</summary>
        private void AddUnmanagedRelations()
        {
            foreach (var obj in _tables.Values.SelectMany(t => t).ToList())
            {
                AddRelations(obj, ModelInfo.Get(obj.GetType()), true);
            }
        }

        public void Remove(IEnumerable<RealmObjectBase> objects)
        {
            EnsureWriter();
            lock (_data)
            {
                var removed = new HashSet<long>();
                var pending = new Queue<RealmObjectBase>(objects);
                while (pending.Count > 0)
                {
                    var obj = pending.Dequeue();
                    if (obj.Store != this || obj.Removed)
                    {
                        continue;
                    }

                    var table = Table(obj.GetType());
                    var index = table.FindIndex(o => o.RowId == obj.RowId);
                    if (index >= 0)
                    {
                        _removedInWrite.Add(table[index]);
                        table[index].Removed = true;
                        table.RemoveAt(index);
                    }

                    obj.Removed = true;
                    removed.Add(obj.RowId);

                    // Embedded objects go with their owner.
                    var info = ModelInfo.Get(obj.GetType());
                    foreach (var property in info.Properties.Where(p => p.Kind == PropertyKind.Object))
                    {
                        if (info.Read(obj, property) is EmbeddedObject embedded)
                        {
                            pending.Enqueue(embedded);
                        }
                    }
                }

                Unlink(removed);
            }
        }

        /// <summary>Links to removed objects become null; lists drop them.</summary>
        private void Unlink(HashSet<long> removed)
        {
            foreach (var obj in _tables.Values.SelectMany(t => t))
            {
                var info = ModelInfo.Get(obj.GetType());
                foreach (var property in info.Properties)
                {
                    if (property.Kind == PropertyKind.Object && info.Read(obj, property) is RealmObjectBase related && related.Store == this && removed.Contains(related.RowId))
                    {
                        info.Write(obj, property, null);
                    }
                    else if (property.Kind == PropertyKind.List && typeof(RealmObjectBase).IsAssignableFrom(property.ItemType))
                    {
                        var list = info.List(obj, property);
                        for (var i = list.Count - 1; i >= 0; i--)
                        {
                            if (list[i] is RealmObjectBase item && item.Store == this && removed.Contains(item.RowId))
                            {
                                list.RemoveAt(i);
                            }
                        }
                    }
                }
            }
        }

        private void Redirect(RealmObjectBase from, RealmObjectBase to)
        {
            foreach (var obj in _tables.Values.SelectMany(t => t))
            {
                var info = ModelInfo.Get(obj.GetType());
                foreach (var property in info.Properties)
                {
                    if (property.Kind == PropertyKind.Object && ReferenceEquals(info.Read(obj, property), from))
                    {
                        info.Write(obj, property, to);
                    }
                    else if (property.Kind == PropertyKind.List && typeof(RealmObjectBase).IsAssignableFrom(property.ItemType))
                    {
                        var list = info.List(obj, property);
                        for (var i = 0; i < list.Count; i++)
                        {
                            if (ReferenceEquals(list[i], from))
                            {
                                list[i] = to;
                            }
                        }
                    }
                }
            }
        }

        private List<RealmObjectBase> Table(Type type)
        {
            if (!_tables.TryGetValue(type, out var table))
            {
                table = new List<RealmObjectBase>();
                _tables[type] = table;
            }

            return table;
        }

        // ---- backlinks

        private void SetBacklinks(RealmObjectBase obj, ModelInfo info)
        {
            foreach (var (property, source, name) in info.Backlinks)
            {
                var query = typeof(RealmStore).GetMethod(nameof(Backlinks), BindingFlags.NonPublic | BindingFlags.Instance)
                    .MakeGenericMethod(source)
                    .Invoke(this, new object[] { obj, name });
                if (property.GetSetMethod(true) != null)
                {
                    property.SetValue(obj, query);
                }
                else
                {
                    property.DeclaringType.GetField($"<{property.Name}>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(obj, query);
                }
            }
        }

        private IQueryable<T> Backlinks<T>(RealmObjectBase target, string propertyName)
        {
            var info = ModelInfo.Get(typeof(T));
            var property = info.Find(propertyName);
            return new LiveEnumerable<T>(() => Snapshot<T>().Where(o =>
            {
                var value = info.Read((RealmObjectBase)(object)o, property);
                return value is IEnumerable list && !(value is string)
                    ? list.Cast<object>().Contains(target)
                    : target.Equals(value);
            })).AsQueryable();
        }

        // ---- notifications

        public void Subscribe(INotificationSubscription subscription)
        {
            lock (_data)
            {
                _subscriptions.Add(subscription);
            }
        }

        public void Unsubscribe(INotificationSubscription subscription)
        {
            lock (_data)
            {
                _subscriptions.Remove(subscription);
            }
        }

        private void Notify()
        {
            INotificationSubscription[] subscriptions;
            lock (_data)
            {
                subscriptions = _subscriptions.ToArray();
            }

            foreach (var subscription in subscriptions)
            {
                subscription.Evaluate();
            }
        }

        // ---- file

        private JObject Serialize()
        {
            var tables = new JObject();
            foreach (var table in _tables.Where(t => t.Value.Count > 0))
            {
                var info = ModelInfo.Get(table.Key);
                var records = new JArray();
                foreach (var obj in table.Value)
                {
                    var record = new JObject { ["$id"] = obj.RowId };
                    foreach (var property in info.Properties)
                    {
                        var value = info.Read(obj, property);
                        record[property.Name] = property.Kind == PropertyKind.List
                            ? new JArray(((IEnumerable)value ?? new object[0]).Cast<object>().Select(ToJson).Where(t => t.Type != JTokenType.Null))
                            : ToJson(value);
                    }

                    records.Add(record);
                }

                tables[table.Key.Name] = records;
            }

            return new JObject
            {
                ["schemaVersion"] = _schemaVersion,
                ["nextId"] = _nextRowId,
                ["tables"] = tables,
            };
        }

        private JToken ToJson(object value)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case RealmObjectBase related:
                    return related.Store == this && !related.Removed ? new JValue(related.RowId) : JValue.CreateNull();
                case DateTimeOffset date:
                    return new JValue(date.ToString("O", CultureInfo.InvariantCulture));
                case byte[] bytes:
                    return new JValue(Convert.ToBase64String(bytes));
                default:
                    return JToken.FromObject(value);
            }
        }

        private static object FromJson(JToken token, Type type)
        {
            var plain = Nullable.GetUnderlyingType(type) ?? type;
            if (token == null || token.Type == JTokenType.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            if (plain == typeof(DateTimeOffset))
            {
                return DateTimeOffset.Parse((string)token, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }

            if (plain == typeof(byte[]))
            {
                return Convert.FromBase64String((string)token);
            }

            return token.ToObject(plain);
        }

        /// <summary>Builds the tables from their JSON, reusing the instances in <paramref name="known"/> by row id.</summary>
        private void Load(JObject tables, Dictionary<long, RealmObjectBase> known)
        {
            var types = KnownTypes();
            var byId = new Dictionary<long, RealmObjectBase>();
            var records = new List<(RealmObjectBase Obj, ModelInfo Info, JObject Record)>();
            _tables.Clear();

            foreach (var table in tables.Properties())
            {
                var type = types.FirstOrDefault(t => t.Name == table.Name);
                if (type == null)
                {
                    continue;
                }

                var info = ModelInfo.Get(type);
                foreach (JObject record in (JArray)table.Value)
                {
                    var id = (long)record["$id"];
                    var obj = known.TryGetValue(id, out var existing) ? existing : info.CreateStored();
                    obj.Store = this;
                    obj.Realm ??= _owner;
                    obj.RowId = id;
                    obj.Removed = false;
                    obj.Values ??= new Dictionary<string, object>();

                    byId[id] = obj;
                    Table(type).Add(obj);
                    records.Add((obj, info, record));
                }
            }

            foreach (var (obj, info, record) in records)
            {
                foreach (var property in info.Properties)
                {
                    var token = record[property.Name];
                    switch (property.Kind)
                    {
                        case PropertyKind.Value:
                            info.Write(obj, property, FromJson(token, property.Info.PropertyType));
                            break;
                        case PropertyKind.Object:
                            info.Write(obj, property, token != null && token.Type == JTokenType.Integer ? byId.GetValueOrDefault((long)token) : null);
                            break;
                        case PropertyKind.List:
                            var list = info.List(obj, property);
                            list.Clear();
                            foreach (var item in (token as JArray) ?? new JArray())
                            {
                                var value = typeof(RealmObjectBase).IsAssignableFrom(property.ItemType)
                                    ? byId.GetValueOrDefault((long)item)
                                    : FromJson(item, property.ItemType);
                                if (value != null || !typeof(RealmObjectBase).IsAssignableFrom(property.ItemType))
                                {
                                    list.Add(value);
                                }
                            }

                            break;
                    }
                }

                SetBacklinks(obj, info);
            }
        }

        private Type[] KnownTypes()
        {
            if (_config.Schema != null)
            {
                return _config.Schema;
            }

            return Schema.RealmSchema.DefaultTypes.Concat(AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .SelectMany(a =>
                    {
                        try
                        {
                            return a.GetTypes();
                        }
                        catch (ReflectionTypeLoadException e)
                        {
                            return e.Types.Where(t => t != null);
                        }
                    })
                    .Where(t => typeof(RealmObjectBase).IsAssignableFrom(t) && !t.IsAbstract))
                .ToArray();
        }

        private void Persist()
        {
            if (_config.IsInMemory)
            {
                return;
            }

            var bytes = Encoding.UTF8.GetBytes(_committed.ToString(Formatting.None));
            if (_config.EncryptionKey != null)
            {
                using var aes = Aes.Create();
                aes.Key = SHA256.HashData(_config.EncryptionKey);
                bytes = aes.IV.Concat(aes.EncryptCbc(bytes, aes.IV)).ToArray();
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_config.DatabasePath));
            var temp = _config.DatabasePath + ".tmp";
            File.WriteAllBytes(temp, bytes);
            File.Move(temp, _config.DatabasePath, true);
        }

        private JObject ReadFile()
        {
            var bytes = File.ReadAllBytes(_config.DatabasePath);
            if (_config.EncryptionKey != null)
            {
                using var aes = Aes.Create();
                aes.Key = SHA256.HashData(_config.EncryptionKey);
                bytes = aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16));
            }

            using var reader = new JsonTextReader(new StringReader(Encoding.UTF8.GetString(bytes))) { DateParseHandling = DateParseHandling.None };
            return JObject.Load(reader);
        }
    }
}
