/*
 * Base class for dc: metadata elements. Each element holds an attribute value (TypeId), a text
 * Value and an enum Type parsed from TypeId. Subclasses supply the element and attribute names and
 * may replace the parsing. Save writes the element back, reusing the originally parsed opening
 * tag's attributes when present. Serialize and the BinaryReader constructor form a matching binary
 * round trip.
 */
using System;
using System.IO;
using System.Text;
using Majestic12;

namespace Ralmetra.Core.Epub.Meta
{
    public abstract class AbstractMetaTag<T>
    {
        protected abstract string Tag { get; }
        protected abstract string TypeAttr { get; }
        private readonly HTMLchunk originalOpenChunk;

        public T Type { get; set; }

        public string TypeId { get; set; }

        public string Value { get; set; }

        internal AbstractMetaTag(string id, HTMLchunk originalOpenChunk)
        {
            this.originalOpenChunk = originalOpenChunk;
            TypeId = id;
            // ParseType is virtual and runs here, before any derived constructor body, so
            // overrides can rely only on TypeId.
            Type = ParseType();
        }

        /// <summary>
        /// Case-insensitive match of TypeId against the enum names; a null, empty or unknown TypeId
        /// falls back to default(T).
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        protected virtual T ParseType()
        {
            try
            {
                return (T) Enum.Parse(typeof (T), TypeId, true);
            }
            catch
            {
                return default(T);
            }
        }

        public override bool Equals(object obj)
        {
            var dc = obj as AbstractMetaTag<T>;
            if (dc == null) return false;
            return String.Equals(dc.TypeId, TypeId, StringComparison.OrdinalIgnoreCase)
                && String.Equals(dc.Value, Value, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (Value != null ? Value.GetHashCode() : 0) + (TypeId != null ? TypeId.GetHashCode() : 0);
        }

        public virtual void Save(StringBuilder sb)
        {
            if (string.IsNullOrEmpty(Value))
            {
                return;
            }

            sb.Append('<');
            sb.Append(Tag);
            // A deserialized tag has no original chunk, so only TypeAttr and TypeId are written
            // then.
            if (originalOpenChunk != null)
            {
                sb.Append(' ');
                sb.Append(originalOpenChunk.GenerateParamsHTML());
            }
            else if (!string.IsNullOrEmpty(TypeId))
            {
                sb.AppendFormat(" {0}=\"{1}\"", TypeAttr, TypeId);
            }
            sb.Append('>');
            sb.Append(Value);
            sb.AppendFormat("</{0}>", Tag);
            sb.AppendLine();
        }

        internal virtual void Serialize(BinaryWriter writer)
        {
            // Must stay in the order the BinaryReader constructor reads: TypeId, then Value.
            SerializerUtil.Serialize(writer, TypeId);
            SerializerUtil.Serialize(writer, Value);
        }

        protected AbstractMetaTag(BinaryReader reader)
            : this(SerializerUtil.DeserializeString(reader), null)
        {
            Value = SerializerUtil.DeserializeString(reader);
        }
    }
}
