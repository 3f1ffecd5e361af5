/*
 * Requests an update by sending the requested version, the client version and the device id as
 * three Int64 values after the base header. The Obsolete attribute is set to error, so any code
 * that uses this type fails to compile.
 */
using System;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests
{
    [System.Obsolete("not supported any more", true)]
	public sealed class UpdateGetRequest : Packet
	{
		private long updVer;
		private long currVer;
		private long deviceId;

		public UpdateGetRequest()
		{
			// 24 bytes is the three 8-byte fields.
			base.Length = 24u;
			this.Type = (short)Enums.Commands.UPD_GET;
		}
		internal UpdateGetRequest(BinaryReader reader)
		{
			this.updVer = reader.ReadInt64();
			this.currVer = reader.ReadInt64();
			this.deviceId = reader.ReadInt64();
		}
		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			writer.Write(this.updVer);
			writer.Write(this.currVer);
			writer.Write(this.deviceId);
			writer.Flush();
		}
		public long RequestedVersion
		{
			get
			{
				return this.updVer;
			}
			set
			{
				this.updVer = value;
			}
		}
		public long ClientVersion
		{
			get
			{
				return this.currVer;
			}
			set
			{
				this.currVer = value;
			}
		}
		public long DeviceId
		{
			get
			{
				return this.deviceId;
			}
			set
			{
				this.deviceId = value;
			}
		}
	}
}
