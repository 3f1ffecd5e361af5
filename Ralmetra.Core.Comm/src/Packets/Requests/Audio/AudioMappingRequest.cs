using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests.Audio
{
	/// <summary>
	/// Asks for the mapping between an ebook and an audiobook; without an audiobook id the
	/// server picks the default mapping of the ebook.
	/// </summary>
	public sealed class AudioMappingRequest : AbstractDictionaryPacket, ISessionRequest
	{
		private enum Fields : ushort
		{
			SessionId,
			EbookId,
			EbookVersion,
			AudioId
		}

		public AudioMappingRequest()
		{
			Type = (short)Enums.Commands.AUDIO_MAPPING_REQ;
		}

		internal AudioMappingRequest(BinaryReader reader) : base(reader)
		{
		}

		public string SessionId
		{
			get { return GetString((ushort)Fields.SessionId); }
			set { PutString((ushort)Fields.SessionId, value); }
		}

		public long EbookId
		{
			get { return GetLong((ushort)Fields.EbookId); }
			set { PutLong((ushort)Fields.EbookId, value); }
		}

		public long EbookVersion
		{
			get { return GetLong((ushort)Fields.EbookVersion); }
			set { PutLong((ushort)Fields.EbookVersion, value); }
		}

		public long AudiobookId
		{
			get { return GetLong((ushort)Fields.AudioId); }
			set { PutLong((ushort)Fields.AudioId, value); }
		}
	}
}
