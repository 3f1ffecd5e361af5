using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests.Audio
{
	/// <summary>
	/// Asks for the download address of one file of an audiobook.
	/// </summary>
	public sealed class AudioFileRequest : AbstractDictionaryPacket, ISessionRequest
	{
		private enum Fields : ushort
		{
			SessionId,
			AudioId,
			FileIndex
		}

		public AudioFileRequest()
		{
			Type = (short)Enums.Commands.AUDIO_FILE_REQ;
		}

		internal AudioFileRequest(BinaryReader reader) : base(reader)
		{
		}

		public string SessionId
		{
			get { return GetString((ushort)Fields.SessionId); }
			set { PutString((ushort)Fields.SessionId, value); }
		}

		public long AudiobookId
		{
			get { return GetLong((ushort)Fields.AudioId); }
			set { PutLong((ushort)Fields.AudioId, value); }
		}

		public int FileIndex
		{
			get { return GetInt((ushort)Fields.FileIndex); }
			set { PutInt((ushort)Fields.FileIndex, value); }
		}
	}
}
