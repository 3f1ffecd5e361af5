/*
 * A dc:identifier element carrying both an element id and an opf:scheme. The scheme name maps
 * case-insensitively onto ISBN, UUID or OTHER.
 */
using System.IO;
using System.Text;
using Majestic12;

namespace Ralmetra.Core.Epub.Meta
{
    public enum Identifier
	{
		OTHER,
		ISBN,
		UUID
	}

    public class EpubIdentifier : AbstractMetaTag<Identifier>
	{
		/// <summary>
		/// Value of the element's id attribute, separate from TypeId, which holds the scheme.
		/// </summary>
		public string Id { get; set; }

        internal EpubIdentifier(string typeId, string id, HTMLchunk originalOpenChunk)
            : base(typeId, originalOpenChunk)
		{
			Id = id;
		}

		protected override string Tag
		{
			get { return "dc:identifier"; }
		}

		protected override string TypeAttr
		{
			get { return "opf:scheme"; }
		}

		/// <summary>
		/// Rebuilds the attributes from Id and TypeId rather than from the originally parsed tag.
		/// It still writes an element when only Id is set.
		/// </summary>
		public override void Save(StringBuilder sb)
		{
			if (string.IsNullOrEmpty(Id) && string.IsNullOrEmpty(Value))
			{
				return;
			}

			sb.AppendFormat("<{0}", Tag);
			if (!string.IsNullOrEmpty(Id))
			{
                sb.AppendFormat(" {0}=\"{1}\"", "id", Id);
			}
			if (!string.IsNullOrEmpty(TypeId))
			{
                sb.AppendFormat(" {0}=\"{1}\"", TypeAttr, TypeId);
			}
			sb.Append('>');
			sb.Append(Value);
			sb.AppendFormat("</{0}>", Tag);
			sb.AppendLine();
		}

        internal override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            // Id follows the base fields, matching the read order of the BinaryReader constructor.
            SerializerUtil.Serialize(writer, Id);
        }

		internal EpubIdentifier(BinaryReader reader)
            : base(reader)
		{
            Id = SerializerUtil.DeserializeString(reader);
		}
	}
}
