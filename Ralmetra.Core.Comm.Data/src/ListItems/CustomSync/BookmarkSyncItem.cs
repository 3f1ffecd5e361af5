/*
 * Serializes a guid-keyed bookmark. It writes a removed flag, then, unless removed, the name, text
 * position, book id, book version and sharing flag. The base class's optional dictionary follows.
 * Unlike the base class, every constructor here enables the dictionary by default.
 */
using System.IO;

namespace Ralmetra.Core.Comm.Data.ListItems.CustomSync
{
	public class BookmarkSyncItem : AbstractGuidSyncItem
	{
        public const int MaxBookmarkNameLength = 128;

		public bool SyncWithFacebook { get; set; }

		public long PositionInText { get; set; }

		public long BookId { get; set; }

		public long BookVersion { get; set; }

		public virtual string BookmarkName { get; set; }

		/// <summary>
		/// Any nonzero book version counts as paper.
		/// </summary>
		public bool IsPaper => BookVersion != 0;

		public BookmarkSyncItem(string guid, bool supportDictionaryInSyncItems = true)
			: base(guid, supportDictionaryInSyncItems)
		{
			Type = Enums.CustomSyncType.BOOKMARK;
		}

		public BookmarkSyncItem(SyncItemId id, bool supportDictionaryInSyncItems = true)
			: base(id, supportDictionaryInSyncItems)
		{
			Type = Enums.CustomSyncType.BOOKMARK;
		}

		protected internal BookmarkSyncItem(BinaryReader reader, bool supportDictionaryInSyncItems = true)
            : base(reader, supportDictionaryInSyncItems)
		{
			Type = Enums.CustomSyncType.BOOKMARK;
		}

		protected override void readSubclassData(BinaryReader reader)
		{
			// A removed bookmark carries nothing after the flag, so the other fields keep the
			// values they already had.
			Removed = reader.ReadBoolean();
			if (Removed)
				return;

			BookmarkName = readString(reader);
			PositionInText = reader.ReadInt64();
			BookId = reader.ReadInt64();
			BookVersion = reader.ReadInt64();
			SyncWithFacebook = reader.ReadBoolean();
		}

		protected override void writeSubclassData(BinaryWriter writer)
		{
			writer.Write(Removed);
			if (Removed)
				return;

			writeString(writer, BookmarkName);
			writer.Write(PositionInText);
			writer.Write(BookId);
			writer.Write(BookVersion);
			writer.Write(SyncWithFacebook);
		}

		protected override int DataLength
		{
			get
			{
				// for removed the data length is simply the removed flag (byte), w/o ID (number of bytes - IdLength) and Timestamp (8 bytes)
				if (Removed) return sizeof(byte) + DictionaryDataLength;
				// The name's size comes from getEncodedStringLength, which has to match the bytes
				// writeString emits, or Length will disagree with the stream.
				return sizeof(bool) + // Removed
				sizeof(long) + // PositionInText
				sizeof(long) + // BookId
				sizeof(long) + // BookVersion
				sizeof(bool) + // SyncWithFacebook
				getEncodedStringLength(BookmarkName) + // BookmarkName
				DictionaryDataLength;
			}
		}
	}
}
