using System.IO;
using Ralmetra.Core.Comm.Data;

namespace Ralmetra.Core.Comm.Packets.Requests.Stats
{
	/// <summary>
	/// One reading (or listening) session of a book, as dictionary entries; the sessions of a
	/// book are written one after another into BookReadSessions.
	/// </summary>
	public class SingleReadSession : SerializableMap
	{
		private static class Fields
		{
			public const ushort ReadTimeSeconds = 1;
			public const ushort TimeOffsetSeconds = 2;
			public const ushort TimeZoneUtsOffset = 3;
			public const ushort WordCount = 4;
			public const ushort ReadRegions = 5;
			public const ushort WasListening = 6;
		}

		public SingleReadSession()
		{
		}

		internal SingleReadSession(BinaryReader reader) : base(reader)
		{
		}

		public int ReadTimeSeconds
		{
			get { return GetInt(Fields.ReadTimeSeconds); }
			set { PutInt(Fields.ReadTimeSeconds, value); }
		}

		/// <summary>
		/// How many seconds before the report the session started.
		/// </summary>
		public int TimeOffsetSeconds
		{
			get { return GetInt(Fields.TimeOffsetSeconds); }
			set { PutInt(Fields.TimeOffsetSeconds, value); }
		}

		public int TimeZoneUtsOffset
		{
			get { return GetInt(Fields.TimeZoneUtsOffset); }
			set { PutInt(Fields.TimeZoneUtsOffset, value); }
		}

		public int WordCount
		{
			get { return GetInt(Fields.WordCount, -1); }
			set { PutInt(Fields.WordCount, value); }
		}

		public byte[] ReadRegions
		{
			get { return GetItem(Fields.ReadRegions); }
			set { PutItem(Fields.ReadRegions, value); }
		}

		public bool WasListening
		{
			get { return GetBool(Fields.WasListening); }
			set { PutBool(Fields.WasListening, value); }
		}
	}
}
