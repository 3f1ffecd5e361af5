using System.Collections.Generic;
using System.IO;
using Ralmetra.Core.Comm.Packets.Requests.Stats;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Signs in an activated device. The fields are the dictionary entries of LoginReqFields;
	/// the reading statistics travel as StatsCount book-session blocks in ReadStats.
	/// </summary>
	public class LoginRequest : AbstractDictionaryPacket
	{
		private readonly List<BookReadSessions> readStats = new List<BookReadSessions>();

		public LoginRequest()
		{
			Type = (short)Enums.Commands.AUTH_REQ_NEW;
		}

		internal LoginRequest(BinaryReader reader) : base(reader)
		{
		}

		public byte[] User
		{
			get { return GetItem((ushort)LoginReqFields.UserName); }
			set { PutItem((ushort)LoginReqFields.UserName, value); }
		}

		public byte[] Password
		{
			get { return GetItem((ushort)LoginReqFields.Password); }
			set { PutItem((ushort)LoginReqFields.Password, value); }
		}

		public long DeviceId
		{
			get { return GetLong((ushort)LoginReqFields.DeviceId, -1); }
			set { PutLong((ushort)LoginReqFields.DeviceId, value); }
		}

		public string AppVersion
		{
			get { return GetString((ushort)LoginReqFields.AppVersion); }
			set { PutString((ushort)LoginReqFields.AppVersion, value); }
		}

		public int NewWordsRead
		{
			get { return GetInt((ushort)LoginReqFields.NewWordsRead); }
			set { PutInt((ushort)LoginReqFields.NewWordsRead, value); }
		}

		public long ClientSequenceNumber
		{
			get { return GetLong((ushort)LoginReqFields.SequenceNumber); }
			set { PutLong((ushort)LoginReqFields.SequenceNumber, value); }
		}

		public string PushId
		{
			get { return GetString((ushort)LoginReqFields.PushId); }
			set { PutString((ushort)LoginReqFields.PushId, value); }
		}

		public string OsVersion
		{
			get { return GetString((ushort)LoginReqFields.OsVersion); }
			set { PutString((ushort)LoginReqFields.OsVersion, value); }
		}

		public short StatsCount
		{
			get { return GetShort((ushort)LoginReqFields.StatsCount); }
			private set { PutShort((ushort)LoginReqFields.StatsCount, value); }
		}

		/// <summary>
		/// Only the count changes here; SaveSessions writes the blocks.
		/// </summary>
		public void AddReadStats(BookReadSessions sessions)
		{
			readStats.Add(sessions);
			StatsCount = (short)readStats.Count;
		}

		/// <summary>
		/// Writes each book's sessions and then all books into the ReadStats entry.
		/// </summary>
		public void SaveSessions()
		{
			using (var ms = new MemoryStream())
			using (var writer = new BinaryWriter(ms))
			{
				foreach (var book in readStats)
				{
					book.SaveSessions();
					book.SerializeDictionary(writer);
				}
				writer.Flush();
				PutItem((ushort)LoginReqFields.ReadStats, ms.ToArray());
			}
		}

		public BookReadSessions[] GetSessions()
		{
			var result = new BookReadSessions[StatsCount];
			var raw = GetItem((ushort)LoginReqFields.ReadStats);
			if (result.Length == 0 || raw == null)
			{
				return new BookReadSessions[0];
			}
			using (var reader = new BinaryReader(new MemoryStream(raw)))
			{
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = new BookReadSessions(reader);
				}
			}
			return result;
		}
	}
}
