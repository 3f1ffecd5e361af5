using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Uploads a user file: the session id, the uint32 data length, then the data.
	/// </summary>
	public class ExportUserFileReq : AbstractAuthRequest
	{
		public Stream DataStream { get; set; }
		public uint StreamLength { get; set; }

		public override uint Length
		{
			get { return 32 + 4 + StreamLength; }
		}

		public ExportUserFileReq()
		{
			this.Type = (short)Enums.Commands.EXPORT_USER_FILE_REQ;
		}

		internal ExportUserFileReq(BinaryReader reader)
		{
			base.ReadSessionId(reader);
			this.StreamLength = reader.ReadUInt32();
			this.DataStream = new MemoryStream(reader.ReadBytes((int)this.StreamLength));
		}

		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			base.WriteSessionId(writer);
			writer.Write(this.StreamLength);
			writer.Flush();
			var buffer = new byte[81920];
			long left = this.StreamLength;
			while (left > 0)
			{
				int read = this.DataStream.Read(buffer, 0, (int)System.Math.Min(buffer.Length, left));
				if (read <= 0)
				{
					throw new EndOfStreamException("user file ended " + left + " bytes early");
				}
				writer.Write(buffer, 0, read);
				left -= read;
			}
			writer.Flush();
		}
	}
}
