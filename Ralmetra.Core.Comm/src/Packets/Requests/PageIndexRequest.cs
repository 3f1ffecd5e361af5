/*
 * Asks for the page index of one document version. After the base header, ToStream writes the
 * document id, the version and the session id, with the length fixed at 48; the reader constructor
 * reads the same three in the same order.
 */
using System;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests
{
	public class PageIndexRequest : AbstractAuthRequest
	{
		public long DocumentId
		{
			get;
			set;
		}
		public long Version
		{
			get;
			set;
		}
		public PageIndexRequest()
		{
			base.Length = 48u;
			this.Type = (short)Enums.Commands.PAGE_INDEX_REQ;
		}
		internal PageIndexRequest(BinaryReader reader)
		{
			this.DocumentId = reader.ReadInt64();
			this.Version = reader.ReadInt64();
			base.ReadSessionId(reader);
		}
		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			writer.Write(this.DocumentId);
			writer.Write(this.Version);
			base.WriteSessionId(writer);
		}
	}
}
