using System;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Asks for a user file: the session id, item id, application id and version, the recursive
	/// flag and the last-modified time (ticks).
	/// </summary>
	public class ImportUserFileReq : AbstractAuthRequest
	{
		public long ItemId { get; set; }
		public long ApplicationId { get; set; }
		public long ApplicationVersion { get; set; }
		public bool IsRecursive { get; set; }
		public DateTime LastModified { get; set; }

		public ImportUserFileReq()
		{
			base.Length = 32 + 8 + 8 + 8 + 1 + 8;
			this.Type = (short)Enums.Commands.IMPORT_USER_FILE_REQ;
		}

		internal ImportUserFileReq(BinaryReader reader)
		{
			base.ReadSessionId(reader);
			this.ItemId = reader.ReadInt64();
			this.ApplicationId = reader.ReadInt64();
			this.ApplicationVersion = reader.ReadInt64();
			this.IsRecursive = reader.ReadBoolean();
			this.LastModified = new DateTime(reader.ReadInt64());
		}

		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			base.WriteSessionId(writer);
			writer.Write(this.ItemId);
			writer.Write(this.ApplicationId);
			writer.Write(this.ApplicationVersion);
			writer.Write(this.IsRecursive);
			writer.Write(this.LastModified.Ticks);
			writer.Flush();
		}
	}
}
