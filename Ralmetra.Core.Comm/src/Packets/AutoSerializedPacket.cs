/*
 * Maps a packet's public properties to numbered dictionary items by reflection, driven by an enum
 * that each subclass returns from PropertyList: each enum name must match a public instance
 * property, and its value becomes the item id. Serialize walks the enum and writes each non-null
 * property with the typed Put call for its type. Deserialize walks it the other way and assigns
 * each property from the typed Get call. Serialization happens lazily, when Length is read or
 * ToStream runs, and the constructors that take input deserialize right after the base constructor
 * has run. Equals, GetHashCode and ToString reuse the same enum walk.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;

using Ralmetra.Core.Comm.Exceptions;
using System.Text;

namespace Ralmetra.Core.Comm.Packets
{
    public abstract class AutoSerializedPacket : AbstractDictionaryPacket
    {
        /// <summary>
        /// Enum whose names are property names and whose values are item ids; its underlying type
        /// has to be int, since ids are unboxed as int before narrowing to ushort. It is read from
        /// inside base constructors, so an override must not rely on state set in a derived
        /// constructor body.
        /// </summary>
        protected abstract Type PropertyList { get; }

        /// <summary>
        /// Set after the first Serialize, which makes every later call return at once.
        /// </summary>
        private bool isSerialized;

        public override uint Length
        {
            get
            {
                // Runs Serialize first so the Put calls for all properties have been made before
                // the base class reports its length.
                Serialize(PropertyList);
                return base.Length;
            }

            // Assignments are ignored and the value always comes from the getter, so CopyBaseInfo
            // setting Length has no effect on this type.
            protected set { }
        }

        public AutoSerializedPacket() : base() { }
        public AutoSerializedPacket(int ver) : base(ver) { }
        public AutoSerializedPacket(BinaryReader input, bool readInput)
            : base(input, readInput)
        {
            // Runs before any derived constructor body, so the properties already hold the read
            // values when that body starts.
            Deserialize(PropertyList);
        }
        public AutoSerializedPacket(BinaryReader input)
            : base(input)
        {
            Deserialize(PropertyList);
        }
        public AutoSerializedPacket(Packet basePacket, BinaryReader input)
            : base(basePacket.ProtocolVersion)
        {
            // Only the protocol version is taken from basePacket; the items are read from input
            // here, ahead of Deserialize, which looks them up by id.
            DeserializeDictionary(input);
            Deserialize(PropertyList);
        }
        public AutoSerializedPacket(AutoSerializedPacket basePacket) : base(basePacket)
        {
            // Rebuilds the properties from whatever items the base constructor holds after copying
            // basePacket.
            Deserialize(PropertyList);
        }

        public override void ToStream(BinaryWriter writer)
        {
            // Serialize must come first; base.ToStream then reads Length, whose getter calls
            // Serialize again, and that second call returns early.
            Serialize(PropertyList);
            base.ToStream(writer);
        }

        protected virtual void Serialize(Type propertyList)
        {
            if (isSerialized)
                return;

            // Enum.GetValues and Enum.GetNames both return members sorted by value, so index i
            // pairs a name with its own id. Example: SamplePacket.Props gives the name MyString
            // with id 0.
            Array idArray = Enum.GetValues(propertyList);

            string[] propertyNames = Enum.GetNames(propertyList);

            for (int i = 0; i < propertyNames.Length; i++)
            {
                string propname = (string)propertyNames.GetValue(i);
                PropertyInfo prop = GetPropertyInfo(propname);
                Type t = prop.PropertyType;
                // The double cast unboxes the enum value as int and then narrows it; in an
                // unchecked context a value above 65535 wraps, and an enum whose underlying type
                // is not int throws InvalidCastException.
                ushort id = (ushort)(int)idArray.GetValue(i);
                SerializeField(prop, t, id);
            }

            isSerialized = true;
        }

        private PropertyInfo GetPropertyInfo(string propname)
        {
            PropertyInfo prop = null;

            // GetProperty throws AmbiguousMatchException when a subclass hides an inherited
            // property with new; the retry limits the search to the runtime type, so that type's
            // own declaration wins.
            try { prop = GetType().GetProperty(propname, BindingFlags.Instance | BindingFlags.Public); }
            catch (AmbiguousMatchException) { prop = GetType().GetProperty(propname, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly); }

            // Also reached when the retry finds nothing because the hiding property is not
            // declared on the runtime type itself.
            if (prop == null)
            {
                throw new ArgumentException(string.Format("property {0} not found in class {1}", propname, GetType().Name));
            }

            return prop;
        }

        protected virtual void SerializeField(PropertyInfo prop, Type t, ushort id)
        {
            object val = prop.GetValue(this, null);

            // A null value, such as an unset string or nullable, makes no Put call at all for its
            // id.
            if (val != null)
            {
                // For a Nullable type GetValue returns the boxed underlying value, so the plain
                // unboxing casts below also serve the nullable cases.
                if (t == typeof(Int64) || t == typeof(Int64?))
                {
                    PutLong(id, (Int64)val);
                }
                else if (t == typeof(Int32) || t == typeof(Int32?))
                {
                    PutInt(id, (Int32)val);
                }
                else if (t == typeof(bool) || t == typeof(bool?))
                {
                    PutBool(id, (bool)val);
                }
                else if (t == typeof(byte) || t == typeof(byte?))
                {
                    PutByte(id, (byte)val);
                }
                else if (t == typeof(double) || t == typeof(double?))
                {
                    PutDouble(id, (double)val);
                }
                else if (t == typeof(float) || t == typeof(float?))
                {
                    PutFloat(id, (float)val);
                }
                else if (t == typeof(string))
                {
                    PutString(id, (string)val);
                }
                else if (t == typeof(byte[]))
                {
                    PutItem(id, (byte[])val);
                }
                else if (t.IsEnum)
                {
                    // Unboxing to int only works for enums whose underlying type is int.
                    PutInt(id, (int)val);
                }
                else throw new ArgumentException(string.Format("unknown serialization type {0} for property {1} of packet {2}",
                    t.Name, prop.Name, GetType().Name));
            }
        }

        protected virtual void Deserialize(Type propertyList)
        {
            // Unlike Serialize this has no guard, so each call reassigns every listed property
            // from the current items.
            Array valuesArray = Enum.GetValues(propertyList);

            var names = Enum.GetNames(propertyList);

            for (int i = 0; i < names.Length; i++)
            {
                string propname = (string)names.GetValue(i);
                ushort id = (ushort)(int)valuesArray.GetValue(i);

                PropertyInfo propertyInfo = GetPropertyInfo(propname);

                DeserializeField(propertyInfo, propertyInfo.PropertyType, id);
            }
        }

        protected virtual void DeserializeField(PropertyInfo prop, Type t, ushort id)
        {
            // Nullable<T> has the runtime name Nullable`1, which this prefix check detects; a
            // nullable property whose item comes back null is set to null instead of going to a
            // typed getter. Non-nullable types always go to the typed getter.
            if (t.Name.StartsWith("Nullable") && GetItem(id) == null)
            {
                prop.SetValue(this, null, null);
            }
            else
                if (t == typeof(Int64) || t == typeof(Int64?))
                {
                    prop.SetValue(this, GetLong(id), null);
                }
                else if (t == typeof(Int32) || t == typeof(Int32?))
                {
                    prop.SetValue(this, GetInt(id), null);
                }
                else if (t == typeof(bool) || t == typeof(bool?))
                {
                    prop.SetValue(this, GetBool(id), null);
                }
                else if (t == typeof(byte) || t == typeof(byte?))
                {
                    prop.SetValue(this, GetByte(id), null);
                }
                else if (t == typeof(double) || t == typeof(double?))
                {
                    prop.SetValue(this, GetDouble(id), null);
                }
                else if (t == typeof(float) || t == typeof(float?))
                {
                    prop.SetValue(this, GetFloat(id), null);
                }
                else if (t == typeof(string))
                {
                    prop.SetValue(this, GetString(id), null);
                }
                else if (t == typeof(byte[]))
                {
                    prop.SetValue(this, GetItem(id), null);
                }
                else if (t.IsEnum)
                {
                    prop.SetValue(this, GetInt(id), null);
                }
                else throw new ArgumentException(string.Format("unknown serialization type {0} for property {1} of packet {2}",
                    t.Name, prop.Name, GetType().Name));
        }

        /// <summary>
        /// Two packets only compare equal when this returns true; the default compares the packet
        /// Type codes.
        /// </summary>
        protected virtual bool TypeEquals(AutoSerializedPacket other)
        {
            return Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            // Anything that is not an AutoSerializedPacket falls back to the base comparison.
            if (obj is AutoSerializedPacket == false)
                return base.Equals(obj);

            var other = obj as AutoSerializedPacket;

            if (TypeEquals(other) == false)
            {
                return false;
            }

            // Properties are looked up on this instance's type and read from both objects with the
            // same PropertyInfo.
            Type pl = PropertyList;

            Array idArray = Enum.GetValues(pl);

            string[] propertyNames = Enum.GetNames(pl);

            for (int i = 0; i < propertyNames.Length; i++)
            {
                string propname = (string)propertyNames.GetValue(i);

                // Same lookup as serialization, so a hidden property resolves to the one declared
                // on the most derived type.
                var prop = GetPropertyInfo(propname);

                if (prop == null)
                {
                    throw new ArgumentException(string.Format("property {0} not found in class {1}", propname, GetType().Name));
                }

                object val1 = prop.GetValue(this, null);
                object val2 = prop.GetValue(other, null);

                // Two nulls count as equal; exactly one null makes the packets differ.
                if (val1 == null || val2 == null)
                {
                    if (val1 == null && val2 != null || val2 == null && val1 != null)
                    {
                        return false;
                    }
                }
                else if (prop.PropertyType.IsArray == true)
                {
                    // Arrays such as byte[] items are compared element by element with Equals,
                    // because array Equals only tests reference identity.
                    Array arr1 = (Array)val1;
                    Array arr2 = (Array)val2;

                    int len1 = arr1.Length;
                    int len2 = arr2.Length;

                    if (len1 != len2)
                        return false;

                    for (int j = 0; j < len1; j++)
                    {
                        if (arr1.GetValue(j).Equals(arr2.GetValue(j)) == false)
                            return false;
                    }
                }
                else if (val1.Equals(val2) == false)
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Only the enum names feed the hash, so all instances sharing a PropertyList get the
            // same value whatever their contents, and equal packets that share it hash alike.
            var names = Enum.GetNames(PropertyList);
            return string.Join(string.Empty, names).GetHashCode();
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            Type pl = PropertyList;

            // Output looks like "SamplePacket {MyString:abc, }" followed by a line break; the
            // separator after the last property is kept.
            sb.Append(GetType().Name).Append(" {");

            Array idArray = Enum.GetValues(pl);

            string[] propertyNames = Enum.GetNames(pl);

            for (int i = 0; i < propertyNames.Length; i++)
            {
                string propname = (string)propertyNames.GetValue(i);

                var prop = GetPropertyInfo(propname);

                if (prop == null)
                {
                    throw new ArgumentException(string.Format("property {0} not found in class {1}", propname, GetType().Name));
                }

                // Goes through GetPropertyValue so a subclass can change how a value is shown
                // without touching the real property.
                var val = GetPropertyValue(prop);

                sb.AppendFormat("{0}:{1}, ", propname, val);
            }

            sb.AppendLine("}");
            return sb.ToString();
        }

        protected virtual object GetPropertyValue(PropertyInfo p)
        {
            return p.GetValue(this, null);
        }
    }
}
