/*
 * Extends the document item with a DRM IV and key. Each is written after the parent's fields as a
 * 16-bit length followed by the bytes. The item reports itself as protected.
 */
using System.IO;

namespace Ralmetra.Core.Comm.Data.ListItems
{
	public class DrmDocumentListItem : DocumentListItem
	{
		public override int Length
		{
			// Each array adds its length plus 2 bytes, and a null one adds just 2. A 16-byte IV
			// and a 32-byte key add 18 + 34 = 52.
			get { return base.Length + (IV != null ? IV.Length + sizeof(short) : sizeof(short)) + (Key != null ? Key.Length + sizeof(short) : sizeof(short)); }
		}

		protected internal override DocType DocumentType
		{
			get { return DocType.PROTECTED; }
		}

		public byte[] IV { get; set; }

		public byte[] Key { get; set; }


		public override bool IsDrm { get => true; set {} }

		public override byte[] DrmIv
		{
			get { return IV; }
			set { IV = value; }
		}

		public override byte[] DrmKey
		{
			get { return Key; }
			set { Key = value; }
		}

		public DrmDocumentListItem()
		{
		}

		protected internal DrmDocumentListItem(Stream input)
			: base(input)
		{
		}

		protected override void readSubclassData(BinaryReader reader)
		{
			base.readSubclassData(reader);

			// A zero or negative length leaves the array null, so an empty array written below
			// reads back as null.
			int ivCount = reader.ReadInt16();
			if (ivCount > 0)
				IV = reader.ReadBytes(ivCount);

			ivCount = reader.ReadInt16();
			if (ivCount > 0)
				Key = reader.ReadBytes(ivCount);
		}

		protected override void writeSubclassData(BinaryWriter writer)
		{
			base.writeSubclassData(writer);

			writer.Write(IV != null ? (short) IV.Length : (short) 0);
			if (IV != null && IV.Length > 0) writer.Write(IV);

			writer.Write(Key != null ? (short) Key.Length : (short) 0);
			if (Key != null && Key.Length > 0) writer.Write(Key);
		}
	}
}
