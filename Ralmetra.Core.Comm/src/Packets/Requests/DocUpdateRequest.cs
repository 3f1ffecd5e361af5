using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Asks for the update of a document from CurrentVersion to RequestedVersion.
	/// </summary>
	public class DocUpdateRequest : AbstractAuthRequest
	{
		public long DocumentId { get; set; }
		public long RequestedVersion { get; set; }
		public long CurrentVersion { get; set; }

		public DocUpdateRequest()
		{
			base.Length = 56u;
			this.Type = (short)Enums.Commands.DOC_UPD_REQ;
		}

		internal DocUpdateRequest(BinaryReader reader)
		{
			this.DocumentId = reader.ReadInt64();
			this.RequestedVersion = reader.ReadInt64();
			this.CurrentVersion = reader.ReadInt64();
			base.ReadSessionId(reader);
		}

		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			writer.Write(this.DocumentId);
			writer.Write(this.RequestedVersion);
			writer.Write(this.CurrentVersion);
			base.WriteSessionId(writer);
			writer.Flush();
		}
	}
}
