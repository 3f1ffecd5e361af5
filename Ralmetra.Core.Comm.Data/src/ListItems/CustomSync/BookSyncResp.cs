/*
 * Carries two server totals for one book, total access count and total seconds, as 64-bit fields
 * after the common sync header.
 */
using System;
using System.IO;
using Ralmetra.Core.Comm.Data.Enums;

namespace Ralmetra.Core.Comm.Data.ListItems.CustomSync
{
	public class BookSyncResp : AbstractBookSyncItem
	{
		public long TotalSecondsSpent { get; set; }
		public long TotalAccessCount { get; set; }

		public BookSyncResp(long id, long ver) : base(id, ver)
		{
			Type = CustomSyncType.BOOK_META_RESPONSE;
		}

		protected internal BookSyncResp(BinaryReader reader)
            : base(reader)
        {
			Type = CustomSyncType.BOOK_META_RESPONSE;
		}

		public BookSyncResp(SyncItemId id)
			: base(id)
		{
			Type = CustomSyncType.BOOK_META_RESPONSE;
		}

		protected override void readSubclassData(BinaryReader reader)
		{
			// Access count comes before seconds on both the read and write side; DataLength counts
			// their 16 bytes.
			TotalAccessCount = reader.ReadInt64();
			TotalSecondsSpent = reader.ReadInt64();
		}

		protected override void writeSubclassData(BinaryWriter writer)
		{
			writer.Write(TotalAccessCount);
			writer.Write(TotalSecondsSpent);
		}

		protected override int DataLength
		{
			get
			{
				return sizeof(long) + sizeof(long);
			}
		}
	}
}
