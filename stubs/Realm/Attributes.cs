// Stand-in for Realm .NET (Realms): the model attributes and the weaver's marker types.
using System;

namespace Realms
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IndexedAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredAttribute : Attribute { }

    /// <summary>The property is not stored.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoredAttribute : Attribute { }

    /// <summary>The property lists the objects whose property <see cref="Property"/> points at this one.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class BacklinkAttribute : Attribute
    {
        public BacklinkAttribute(string property) { Property = property; }

        public string Property { get; }
    }

    /// <summary>The class keeps its stored values through GetValue/SetValue; the helper copies them in on Add.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WovenAttribute : Attribute
    {
        public WovenAttribute(Type helperType) { HelperType = helperType; }

        public Type HelperType { get; }
    }

    /// <summary>The property is stored.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WovenPropertyAttribute : Attribute { }


    /// <summary>Linker hint; no effect here.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;

        public PreserveAttribute() { }

        public PreserveAttribute(bool allMembers, bool conditional)
        {
            AllMembers = allMembers;
            Conditional = conditional;
        }
    }
}

namespace Realms.Weaving
{
    public interface IRealmObjectHelper
    {
        IRealmObjectBase CreateInstance();

        ManagedAccessor CreateAccessor();

        void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults);

        bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value);
    }
}

namespace Realms.Schema
{
    public static class RealmSchema
    {
        private static readonly System.Collections.Generic.List<Type> Defaults = new System.Collections.Generic.List<Type>();

        internal static Type[] DefaultTypes
        {
            get { lock (Defaults) return Defaults.ToArray(); }
        }

        /// <summary>Types a configuration without its own Schema knows when it reads a database file.</summary>
        public static void AddDefaultTypes(System.Collections.Generic.IEnumerable<Type> types)
        {
            lock (Defaults)
            {
                foreach (var type in types)
                    if (!Defaults.Contains(type))
                        Defaults.Add(type);
            }
        }
    }
}
