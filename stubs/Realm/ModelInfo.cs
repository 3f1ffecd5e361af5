// Stand-in for Realm .NET (Realms): what the weaver knows about a model class, read by reflection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Realms.Weaving;

namespace Realms
{
    internal enum PropertyKind
    {
        Value,
        Object,
        List,
    }

    internal sealed class StoredProperty
    {
        public PropertyInfo Info;
        public PropertyKind Kind;
        public Type ItemType;

        /// <summary>A plain class's property woven by hand: its accessors call GetValue/SetValue once managed.</summary>
        public bool HandWoven;

        public string Name => Info.Name;
    }

    /// <summary>
    /// Stored properties: for a woven class those marked [WovenProperty]; for a plain class its
    /// auto-properties (the ones the weaver would take) and the properties whose getter already
    /// reads GetValue (woven by hand), less [Ignored] and [Backlink] ones.
    /// </summary>
    internal sealed class ModelInfo
    {
        private static readonly ConcurrentDictionary<Type, ModelInfo> Cache = new ConcurrentDictionary<Type, ModelInfo>();

        private static readonly HashSet<Type> ValueTypes = new HashSet<Type>
        {
            typeof(bool), typeof(char), typeof(byte), typeof(short), typeof(int), typeof(long), typeof(float),
            typeof(double), typeof(decimal), typeof(string), typeof(DateTimeOffset), typeof(Guid), typeof(byte[]),
        };

        public readonly Type Type;
        public readonly IRealmObjectHelper Helper;
        public readonly List<StoredProperty> Properties = new List<StoredProperty>();
        public readonly List<(PropertyInfo Info, Type Source, string Property)> Backlinks = new List<(PropertyInfo, Type, string)>();
        public readonly StoredProperty PrimaryKey;

        public bool IsWoven => Helper != null;

        public bool IsEmbedded => typeof(EmbeddedObject).IsAssignableFrom(Type);

        public static ModelInfo Get(Type type) => Cache.GetOrAdd(type, t => new ModelInfo(t));

        private ModelInfo(Type type)
        {
            Type = type;
            var woven = type.GetCustomAttribute<WovenAttribute>();
            if (woven != null)
            {
                Helper = (IRealmObjectHelper)Activator.CreateInstance(woven.HelperType, true);
            }

            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.DeclaringType.Assembly == typeof(ModelInfo).Assembly || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                var backlink = property.GetCustomAttribute<BacklinkAttribute>();
                if (backlink != null)
                {
                    Backlinks.Add((property, property.PropertyType.GetGenericArguments()[0], backlink.Property));
                    continue;
                }

                if (property.IsDefined(typeof(IgnoredAttribute)) || !IsStored(property))
                {
                    continue;
                }

                var stored = Describe(property);
                if (stored == null)
                {
                    continue;
                }

                stored.HandWoven = !IsWoven && !IsAutoProperty(property);
                Properties.Add(stored);
                if (property.IsDefined(typeof(PrimaryKeyAttribute)))
                {
                    PrimaryKey = stored;
                }
            }
        }

        private bool IsStored(PropertyInfo property)
        {
            if (IsWoven)
            {
                return property.IsDefined(typeof(WovenPropertyAttribute));
            }

            return IsAutoProperty(property) || ReadsGetValue(property);
        }

        private static bool IsAutoProperty(PropertyInfo property) =>
            property.DeclaringType.GetField($"<{property.Name}>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance) != null;

        /// <summary>Whether the getter's IL calls RealmObjectBase.GetValue or GetListValue.</summary>
        private static bool ReadsGetValue(PropertyInfo property)
        {
            var getter = property.GetGetMethod(true);
            var il = getter?.GetMethodBody()?.GetILAsByteArray();
            if (il == null || property.GetSetMethod(true) == null && !property.PropertyType.IsGenericType)
            {
                return false;
            }

            for (var i = 0; i + 4 < il.Length; i++)
            {
                // call and callvirt, followed by a method token
                if (il[i] != 0x28 && il[i] != 0x6F)
                {
                    continue;
                }

                try
                {
                    var method = getter.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1));
                    if (method.DeclaringType == typeof(RealmObjectBase) && method.Name is "GetValue" or "GetListValue")
                    {
                        return true;
                    }
                }
                catch (ArgumentException)
                {
                    // not a method token at this offset
                }
            }

            return false;
        }

        private static StoredProperty Describe(PropertyInfo property)
        {
            var type = property.PropertyType;
            var plain = Nullable.GetUnderlyingType(type) ?? type;
            if (ValueTypes.Contains(plain))
            {
                return new StoredProperty { Info = property, Kind = PropertyKind.Value };
            }

            if (typeof(RealmObjectBase).IsAssignableFrom(type))
            {
                return new StoredProperty { Info = property, Kind = PropertyKind.Object };
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>))
            {
                var item = type.GetGenericArguments()[0];
                if (typeof(RealmObjectBase).IsAssignableFrom(item) || ValueTypes.Contains(Nullable.GetUnderlyingType(item) ?? item))
                {
                    return new StoredProperty { Info = property, Kind = PropertyKind.List, ItemType = item };
                }
            }

            return null;
        }

        public StoredProperty Find(string name) => Properties.FirstOrDefault(p => p.Name == name);

        public object DefaultOf(string name)
        {
            var type = Find(name)?.Info.PropertyType ?? typeof(object);
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        public RealmObjectBase CreateInstance()
        {
            return IsWoven
                ? (RealmObjectBase)Helper.CreateInstance()
                : (RealmObjectBase)Activator.CreateInstance(Type, true);
        }

        /// <summary>
        /// An object read back from the file. Realm builds an object only when the app reads it, so a
        /// model whose constructor needs what the app sets after opening (AccountSettings'
        /// DefaultCountry) is made without its constructor when that constructor fails here.
        /// </summary>
        public RealmObjectBase CreateStored()
        {
            try
            {
                return CreateInstance();
            }
            catch (Exception)
            {
                return (RealmObjectBase)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(Type);
            }
        }

        /// <summary>The primary key of an object not yet added (read from its own fields).</summary>
        public object PrimaryKeyOf(RealmObjectBase obj)
        {
            if (PrimaryKey == null)
            {
                return null;
            }

            if (IsWoven && !obj.IsManaged)
            {
                return Helper.TryGetPrimaryKeyValue(obj, out var value) ? value : null;
            }

            return PrimaryKey.Info.GetValue(obj);
        }

        /// <summary>Reads a stored value of a managed object.</summary>
        public object Read(RealmObjectBase obj, StoredProperty property)
        {
            if (IsWoven || property.HandWoven)
            {
                if (property.Kind == PropertyKind.List)
                {
                    return property.Info.GetValue(obj);
                }

                return obj.Values.TryGetValue(property.Name, out var value) ? value : DefaultOf(property.Name);
            }

            return property.Info.GetValue(obj);
        }

        /// <summary>Writes a stored value of a managed object without running the model's setter logic.</summary>
        public void Write(RealmObjectBase obj, StoredProperty property, object value)
        {
            if (IsWoven || property.HandWoven && property.Kind != PropertyKind.List)
            {
                obj.Values[property.Name] = value;
            }
            else
            {
                property.Info.SetValue(obj, value);
            }
        }

        /// <summary>The live list behind a to-many property of a managed object.</summary>
        public System.Collections.IList List(RealmObjectBase obj, StoredProperty property)
        {
            if (IsWoven && !obj.Values.ContainsKey(property.Name))
            {
                obj.Values[property.Name] = Activator.CreateInstance(typeof(RealmList<>).MakeGenericType(property.ItemType), obj);
            }

            var list = IsWoven ? obj.Values[property.Name] : property.Info.GetValue(obj);
            if (list == null)
            {
                list = Activator.CreateInstance(typeof(List<>).MakeGenericType(property.ItemType));
                property.Info.SetValue(obj, list);
            }

            return (System.Collections.IList)list;
        }
    }
}
