/*
 * Collects reading sessions for one book into a dictionary packet under keys 1 to 3: book id,
 * session count and a blob of packed sessions. AddReadSession only updates the local list and the
 * count. The blob is built from the list when SaveSessions runs, so SaveSessions must be called
 * after the last add and before the packet is written. GetSessions decodes the blob back into
 * SingleReadSession objects, so it also works on received packets whose local list is empty.
 */
using System.Collections.Generic;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests.Stats
{
	public class BookReadSessions : AbstractDictionaryPacket
	{
		private readonly List<SingleReadSession> sessions = new List<SingleReadSession>();
		private static class BookReadData
		{
			public static readonly ushort BookId = 1;
			public static readonly ushort SessionCount = 2;
			public static readonly ushort Sessions = 3;
		}
		public long BookId
		{
			get
			{
				return base.GetLong(BookReadSessions.BookReadData.BookId);
			}
			set
			{
				base.PutLong(BookReadSessions.BookReadData.BookId, value);
			}
		}
		public short SessionCount
		{
			get
			{
				return base.GetShort(BookReadSessions.BookReadData.SessionCount);
			}
			private set
			{
				base.PutShort(BookReadSessions.BookReadData.SessionCount, value);
			}
		}
		private byte[] Sessions
		{
			get
			{
				return base.GetItem(BookReadSessions.BookReadData.Sessions);
			}
			set
			{
				base.PutItem(BookReadSessions.BookReadData.Sessions, value);
			}
		}

		public BookReadSessions()
		{
		}
		internal BookReadSessions(BinaryReader reader) : base(reader, false)
		{
		}
		public void AddReadSession(SingleReadSession session)
		{
			this.sessions.Add(session);
			// Updates the count only; the blob stays as it was until SaveSessions runs.
			this.SessionCount = (short)this.sessions.Count;
		}
		public SingleReadSession[] GetSessions()
		{
			// Sized from the stored count; each session is read from the blob in turn.
			SingleReadSession[] array = new SingleReadSession[(int)this.SessionCount];
			if (this.SessionCount == 0)
			{
				return array;
			}
			using (MemoryStream memoryStream = new MemoryStream(this.Sessions))
			{
				using (BinaryReader binaryReader = new BinaryReader(memoryStream))
				{
					for (int i = 0; i < (int)this.SessionCount; i++)
					{
						array[i] = new SingleReadSession(binaryReader);
					}
				}
			}
			return array;
		}
		internal void SaveSessions()
		{
			if (this.sessions.Count == 0)
			{
				this.Sessions = new byte[0];
			}
			// The 200 bytes per session is only an initial capacity; the stream grows as needed.
			using (MemoryStream memoryStream = new MemoryStream(this.sessions.Count * 200))
			{
				using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
				{
					foreach (SingleReadSession current in this.sessions)
					{
						// Write(byte[]) adds no length prefix, so each SingleReadSession must read
						// exactly the bytes ToByteArray produced.
						binaryWriter.Write(current.ToByteArray());
					}
					binaryWriter.Flush();
					this.Sessions = memoryStream.ToArray();
				}
			}
		}
	}
}
