/*
 * Asks to update a plugin, sending the plugin id and the client's core and plugin versions as
 * three Int64 values after the base header. The reader constructor reads them back in the same
 * order.
 */
using System;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests
{
	public sealed class PluginUpdateRequest : Packet
	{
		private long pluginId;
		private long clientCoreVer;
		private long clientPluginVer;
		public long PluginId
		{
			get
			{
				return this.pluginId;
			}
			set
			{
				this.pluginId = value;
			}
		}
		public long ClientCoreVersion
		{
			get
			{
				return this.clientCoreVer;
			}
			set
			{
				this.clientCoreVer = value;
			}
		}
		public long ClientPluginVersion
		{
			get
			{
				return this.clientPluginVer;
			}
			set
			{
				this.clientPluginVer = value;
			}
		}
		public PluginUpdateRequest()
		{
			// 24 bytes is the three Int64 fields at 8 bytes each.
			base.Length = 24u;
			this.Type = (short)Enums.Commands.PLUGIN_UPD_REQ;
		}
		internal PluginUpdateRequest(BinaryReader reader)
		{
			this.pluginId = reader.ReadInt64();
			this.clientCoreVer = reader.ReadInt64();
			this.clientPluginVer = reader.ReadInt64();
		}
		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			writer.Write(this.pluginId);
			writer.Write(this.clientCoreVer);
			writer.Write(this.clientPluginVer);
			writer.Flush();
		}
	}
}
