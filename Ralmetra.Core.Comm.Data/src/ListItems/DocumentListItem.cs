/*
 * Describes a document in a list. It stores publisher, language, category, publish date, issue
 * name and download url as subclass fields after the base list-item data. The category id can also
 * pack a content type. encodeCategoryAndFileType stores a negative value whose magnitude holds the
 * type from bit 17 up and the category in the low 16 bits. The CategoryId, ContentType and
 * IsHybrid getters decode it only when the stored value is negative. Page count, word count and
 * IsUnlimited return fixed values.
 */
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Data.ListItems
{
	public class DocumentListItem : AbstractListItem
	{
		public override int RalmetraPageCount
		{
			get => 0;
			set => throw new NotImplementedException();
		}

		public override long WordsCount
		{
			get => 0;
			set => throw new NotImplementedException();
		}

		public override bool IsUnlimited
		{
			get => false;
			set => throw new NotImplementedException();
		}

		public override bool IsLibraryUnlimited
		{
			get => throw new NotImplementedException();
			set => throw new NotImplementedException();
		}

		/// <summary>
		/// The DRM subclass overrides these; here reads give null or false and writes are ignored.
		/// </summary>
		public override byte[] DrmIv { get => null; set {} }

		public override byte[] DrmKey { get => null; set {} }

		public override bool IsDrm { get => false; set {} }

	    public override int Length
	    {
	        get
	        {
	            return base.Length 
                    + getEncodedStringLength(publisher)
                    + getEncodedStringLength(lan)
                    + getEncodedStringLength(categoryName) 
                    + getEncodedStringLength(categoryDesc)
                    + CODE_OFFSET;
            }
	    }

		public override string Publisher
		{
			get { return publisher; }
			set { publisher = value; }
		}

		public string Language
		{
			get { return lan; }
			set { lan = value; }
		}

		public override string CategoryName
		{
			get { return categoryName; }
			set { categoryName = value; }
		}

		public string CategoryDescription
		{
			get { return categoryDesc; }
			set { categoryDesc = value; }
		}

		public override DateTime PublishDate
		{
			get { return publish; }
			set { publish = value; }
		}

		public override string IssueName { get; set; }

		public string DownloadUrl { get; set; }

		public void encodeCategoryAndFileType(long category, bool isAudio, bool isEpub, bool isPdf, bool isMobi)
		{
			DocumentContentType ct = GetContentType(isAudio, isEpub, isPdf, isMobi);
			// Example: category 42 with content type 3 gives 3 << 17 = 393216, plus 42 = 393258,
			// stored as -393258. The category must fit in 16 bits to read back intact.
			categoryId = -1 * (category + (((int) ct) << 17));
		}

		public override long CategoryId
		{
			get
			{
				if (!IsCategoryEncoded) return categoryId;
				// For -393258: 393258 & 0xFFFF = 42.
				return -(categoryId) & 0xFFFF;
			}
			set
			{
				categoryId = value;
			}
		}

		public override DocumentContentType ContentType
		{
			get
			{
				// A value set through the setter wins. Otherwise the type is decoded from a
				// negative categoryId, e.g. 393258 >> 17 = 3. With no set value and an unencoded
				// id, the getter throws.
				if (_contentType.HasValue) return _contentType.Value;
				if (!IsCategoryEncoded) throw new InvalidOperationException("ContentType is not known");
				return (DocumentContentType) (int) ((-(categoryId)) >> 17);
			}
			set
			{
				_contentType = value;
			}
		}

		public override bool IsHybrid
		{
			get
			{
				if (!IsCategoryEncoded) throw new InvalidOperationException("IsHybrid is not known");
				return categoryId % 2 == 1;
			}
			set
			{
			}
		}

		/// <summary>
		/// Plain category ids are non-negative; a negative one marks the packed form.
		/// </summary>
		private bool IsCategoryEncoded => categoryId < 0;

		private const int CODE_OFFSET = 16;

		protected long categoryId;
		protected string publisher;
		protected string lan;
		protected string categoryName;
		protected string categoryDesc;
		protected DateTime publish;

		private DocumentContentType? _contentType;

		public DocumentListItem()
		{
		}

		public DocumentListItem(byte[] raw) : base(raw)
		{
		}

		protected internal DocumentListItem(Stream input) : base(input)
		{
		}

		protected override void readSubclassData(BinaryReader reader)
		{
			// The order must match writeSubclassData exactly, including the 4-byte int at the end.
			publisher = readString(reader);
			lan = readString(reader);
			categoryId = reader.ReadInt64();
			categoryName = readString(reader);
			categoryDesc = readString(reader);
			// The publish date travels as DateTime ticks.
			publish = new DateTime(reader.ReadInt64());
			IssueName = readString(reader);
			DownloadUrl = readString(reader);
			reader.ReadInt32(); //for future
		}

		protected override void writeSubclassData(BinaryWriter writer)
		{
			writeString(writer, publisher);
			writeString(writer, lan);
			writer.Write(categoryId);
			writeString(writer, categoryName);
			writeString(writer, categoryDesc);
			writer.Write(publish.Ticks);
			writeString(writer, IssueName);
			writeString(writer, DownloadUrl);
			writer.Write(0); //for future
		}
	}
}
