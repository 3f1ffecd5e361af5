/*
 * Carries reading progress for one book as fixed-size fields after the common sync header: start
 * and end dates, percentage, access count, time spent and a sharing flag.
 */
using System;
using System.IO;
using Ralmetra.Core.Comm.Data.Enums;

namespace Ralmetra.Core.Comm.Data.ListItems.CustomSync
{
	public class BookSync : AbstractBookSyncItem
	{
		/// <summary>
		/// start of reading
		/// </summary>
		public DateTime? StartDate { get; set; }

		/// <summary>
		/// end of reading
		/// </summary>
		public DateTime? EndDate { get; set; }

		public bool SyncWithFacebook { get; set; }

		/// <summary>
		/// progress (in %)
		/// </summary>
		public short Progress { get; set; }

		public long? AccessCount { get; set; }

		public long TimeSpent { get; set; }

        /// <summary>
        /// Passes -1 as the version.
        /// </summary>
        public BookSync(long id) : this(id, -1)
		{
		}

		public BookSync(long id, long ver) : base(id, ver)
		{
			Type = CustomSyncType.BOOK_META;
		}

		protected internal BookSync(BinaryReader reader)
            : base(reader)
        {
			Type = CustomSyncType.BOOK_META;
		}

		public BookSync(SyncItemId id)
			: base(id)
		{
			Type = CustomSyncType.BOOK_META;
		}

		protected override void readSubclassData(BinaryReader reader)
		{
			// Dates travel as DateTime ticks. The writer sends 0 for a missing date, and any
			// non-positive value leaves the date null.
			long time = reader.ReadInt64();
			if (time > 0)
			{
				StartDate = new DateTime(time);
			}

			time = reader.ReadInt64();
			if (time > 0)
			{
				EndDate = new DateTime(time);
			}

			Progress = reader.ReadInt16();

			// -1 on the wire stands for an unknown count.
			AccessCount = reader.ReadInt64();
			if (AccessCount == -1)
				AccessCount = null;

			TimeSpent = reader.ReadInt64();

			SyncWithFacebook = reader.ReadBoolean();
		}

		protected override void writeSubclassData(BinaryWriter writer)
		{
			if (StartDate != null)
				writer.Write(StartDate.Value.Ticks);
			else writer.Write(0L);

			if (EndDate != null)
				writer.Write(EndDate.Value.Ticks);
			else writer.Write(0L);

			writer.Write(Progress);

			// The conditional has type long, so -1 is written as 8 bytes, matching ReadInt64 on
			// the read side.
			writer.Write(AccessCount.HasValue ? AccessCount.Value : -1);

			writer.Write(TimeSpent);

			writer.Write(SyncWithFacebook);
		}

		protected override int DataLength
		{
			get
			{
				// 8 + 8 + 2 + 8 + 8 + 1 = 35 bytes, in write order.
				return sizeof(long) + sizeof(long) + sizeof(short) + sizeof(long)+ sizeof(long) + sizeof(bool);
			}
		}
	}
}
