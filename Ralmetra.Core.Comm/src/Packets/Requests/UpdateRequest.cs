/*
 * Requests an update by sending the core version, the updater version and the device id as three
 * Int64 values after the base header. The Obsolete attribute is set to error, so any code that
 * uses this type fails to compile.
 */
using System;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests
{
    [System.Obsolete("not supported any more", true)]
	public sealed class UpdateRequest : Packet
	{
		private long coreVer;
		private long updVer;
		private long deviceId;

		public UpdateRequest()
		{
			// 24 bytes is the three 8-byte fields.
			base.Length = 24u;
			this.Type = (short)Enums.Commands.UPD_REQ;
		}
		internal UpdateRequest(BinaryReader reader)
		{
			this.coreVer = reader.ReadInt64();
			this.updVer = reader.ReadInt64();
			this.deviceId = reader.ReadInt64();
		}
		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			writer.Write(this.coreVer);
			writer.Write(this.updVer);
			writer.Write(this.deviceId);
			writer.Flush();
		}
		public long CoreVersion
		{
			get
			{
				return this.coreVer;
			}
			set
			{
				this.coreVer = value;
			}
		}
		public long UpdaterVersion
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
