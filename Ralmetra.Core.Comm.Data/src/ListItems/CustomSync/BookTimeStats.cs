/*
 * Holds a list of reading sessions for one book. They are serialized as a 16-bit count, then three
 * 32-bit ints per session: time offset, read time and word count. An optional UTC offset rides
 * inside the read-time int as a negative number. Sessions without an offset keep a plain
 * non-negative read time.
 */
using Ralmetra.Core.Comm.Data.Enums;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ralmetra.Core.Comm.Data.ListItems.CustomSync
{
	public class SingleBookStat
	{
		public const int UNKNOWN_WORD_COUNT = -1;
		/// <summary>
		/// 12 * 60 * 60 = 43200 seconds, which fits in the 16 bits the encoding leaves for read
		/// time.
		/// </summary>
		public const int MAX_SECONDS = 12 * 60 * 60;

		public int TimeOffsetSeconds { get; set; }
		public int WordCount { get; set; }
		public int ReadTimeSeconds { get; set; }

		public int? TimeZoneUtcOffset { get; set; }

		public override string ToString()
		{
			return $"wc={WordCount} time={ReadTimeSeconds} offset={TimeOffsetSeconds}";
		}
	}

	public class BookTimeStats : AbstractBookSyncItem
	{
		private const int MAX_TIME_OFFSET = 13;
		private const int TIME_OFFSET_ENCODED_MAX = 26;

		/// <summary>
		/// The field initializer runs before the base reader constructor calls readSubclassData, so
		/// reading can append to this list.
		/// </summary>
		private List<SingleBookStat> stats = new List<SingleBookStat>();

		public BookTimeStats(long id) : this(id, -1)
		{
		}
		
		public BookTimeStats(SyncItemId id) : base(id)
		{
			Type = CustomSyncType.BOOK_TIME_STATS;
		}

		public BookTimeStats(long id, long ver) : base(id, ver)
		{
			Type = CustomSyncType.BOOK_TIME_STATS;
		}

		public BookTimeStats(BinaryReader reader) : base(reader)
		{
			Type = CustomSyncType.BOOK_TIME_STATS;
		}

		public void addStat(SingleBookStat s)
		{
			stats.Add(s);
		}

		public void addStatsRange(List<SingleBookStat> s)
		{
			stats.AddRange(s);
		}

		/// <summary>
		/// Returns a copy, so changes to the array do not reach the list.
		/// </summary>
		public SingleBookStat[] Stats => stats.ToArray();

		protected override void readSubclassData(BinaryReader reader)
		{
			short count = reader.ReadInt16();
			for (short i = 0; i < count; i++)
			{
				var stat = new SingleBookStat
				{
					TimeOffsetSeconds = reader.ReadInt32(),
					ReadTimeSeconds = reader.ReadInt32(),
					WordCount = reader.ReadInt32()
				};

				// A negative read time packs a zone offset. The low 16 bits are seconds and the
				// bits above are the offset, with negative offsets stored as 26 + offset. Example:
				// -1376856 becomes 1376856; the low bits give 600, the high part gives 21, and 21
				// > 13 maps back to -(26 - 21) = -5.
				if (stat.ReadTimeSeconds < 0)
				{
					int encodedTimeOffset = -1 * stat.ReadTimeSeconds;

					stat.ReadTimeSeconds = encodedTimeOffset & 0xFFFF;
					stat.TimeZoneUtcOffset = ((encodedTimeOffset - stat.ReadTimeSeconds) >> 16);

					if (stat.TimeZoneUtcOffset > MAX_TIME_OFFSET)
					{
						stat.TimeZoneUtcOffset = TIME_OFFSET_ENCODED_MAX - stat.TimeZoneUtcOffset;
						stat.TimeZoneUtcOffset = -1 * stat.TimeZoneUtcOffset;
					}
				}

				stats.Add(stat);
			}
		}

		protected override void writeSubclassData(BinaryWriter writer)
		{
			writer.Write((short)stats.Count);
			if (stats.Count == 0)
				return;
			foreach (var stat in stats)
			{
				writer.Write(stat.TimeOffsetSeconds);
				if (stat.TimeZoneUtcOffset != null)
				{
					// Example: offset -5 with 600 seconds gives 26 - 5 = 21, then -((21 << 16) +
					// 600) = -1376856. Offset 3 gives -197208. Offset 0 with 0 seconds yields 0,
					// which reads back with no offset.
					int encodedTimeOffset = stat.TimeZoneUtcOffset >= 0 ? stat.TimeZoneUtcOffset.Value : (TIME_OFFSET_ENCODED_MAX + stat.TimeZoneUtcOffset.Value);
					writer.Write(-1 * ((encodedTimeOffset << 16) + stat.ReadTimeSeconds));
				}
				else
				{
					writer.Write(stat.ReadTimeSeconds);
				}
				
				writer.Write(stat.WordCount);
			}
		}

		protected override int DataLength
		{
			get
			{
				// Each stat takes 12 bytes whether or not it carries an offset, plus 2 bytes for
				// the count.
				return ( stats.Count * ((sizeof(int))*3) )
					+ (sizeof(short)) // number of items
					;
			}
		}
	}
}
