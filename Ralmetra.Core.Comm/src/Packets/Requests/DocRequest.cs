using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Asks for a whole document: document id, requested version, then the session id.
	/// </summary>
	public class DocRequest : AbstractAuthRequest
	{
		public long DocumentId { get; set; }
		public long RequestedVersion { get; set; }

		public DocRequest()
		{
			base.Length = 48u;
			this.Type = (short)Enums.Commands.DOC_REQ;
		}

		internal DocRequest(BinaryReader reader)
		{
			this.DocumentId = reader.ReadInt64();
			this.RequestedVersion = reader.ReadInt64();
			base.ReadSessionId(reader);
		}

		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			writer.Write(this.DocumentId);
			writer.Write(this.RequestedVersion);
			base.WriteSessionId(writer);
			writer.Flush();
		}
	}
}
